/*
 * Opens the Options window on a tab; OptionWindowProvider is the one export.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.Dialogs.Options;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    public interface IOptionWindowProvider
    {
        void ShowOptions(OptionsTabEnum initialTab = OptionsTabEnum.General);
    }

    [Export(typeof(IOptionWindowProvider)), PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionWindowProvider : IOptionWindowProvider
    {
        public void ShowOptions(OptionsTabEnum initialTab = OptionsTabEnum.General)
        {
            LiteOptionsWindow.ShowOptions(initialTab);
        }
    }
}
