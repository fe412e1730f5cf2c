/*
 * Runs XamlViewCheck over a fixed list of XAML views in the DebuggerShared project. Each view is
 * expected to report no problems. Each InlineData path becomes its own test case, so a failure
 * names the view at fault.
 */
using Xunit;

namespace Tests.Views
{
    /// <summary>
    /// DebuggerShared's views show what their view models hold: each binding names a member of the view's
    /// DataContext type and each handler named in XAML exists in its code-behind.
    /// </summary>
    public class Views005Tests
    {
        /// <summary>
        /// Paths are relative to the DebuggerShared folder; adding a view means adding a line here.
        /// </summary>
        [Theory]
        [InlineData("Hud/Implementation/Simplify/SimplifyResultView.xaml")]
        [InlineData("Hud/Implementation/Simplify/Joystick/SimplifyJoystick.xaml")]
        [InlineData("Hud/Implementation/Precognition/BooleanPrecognition/SimplifyGraph.xaml")]
        [InlineData("Hud/Implementation/Precognition/ExceptionPrecognition/ExceptionPrecognitionView.xaml")]
        [InlineData("Hud/Implementation/Identifier/IdentifierAnnotationView.xaml")]
        [InlineData("Hud/Implementation/Shortcut/ShortcutView.xaml")]
        [InlineData("UI/Controls/ScrollHitHighlighter.xaml")]
        [InlineData("Services/Notifications/TrialNotificationWindow.xaml")]
        [InlineData("Services/ErrorNotification/ErrorNotificationWindow.xaml")]
        [InlineData("UI/SolvaVexMessageBoxWindow.xaml")]
        [InlineData("Discoverability/DiscoverabilityWindow.xaml")]
        [InlineData("Visualizer/Dialogs/LoginWindow.xaml")]
        [InlineData("Visualizer/Dialogs/Options/LiteOptionsWindow.xaml")]
        [InlineData("Visualizer/Dialogs/Options/HudOptionsView.xaml")]
        [InlineData("Visualizer/ContextActions/ContextActionsControl.xaml")]
        [InlineData("Visualizer/Dialogs/AboutWindow.xaml")]
        [InlineData("Visualizer/DataTip_replacement/DataTipWindow.xaml")]
        public void ViewBindsItsViewModelAndWiresItsHandlers(string view)
        {
            // The project folder is prefixed here, so the list above stays short; Assert.Empty
            // shows every reported problem on failure.
            Assert.Empty(XamlViewCheck.Problems("DebuggerShared/" + view));
        }
    }
}
