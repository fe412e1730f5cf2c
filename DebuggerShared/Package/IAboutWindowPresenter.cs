/*
 * Opens the About window, or the trial notice when the trial has run out.
 */
namespace DebuggerShared.Package
{
    public interface IAboutWindowPresenter
    {
        void ShowAboutWindow();

        void ShowTrialWindow();
    }
}
