/*
 * Opens the Options window on a tab: the lite version's view model, or in the full version
 * OptionsViewModel; OptionWindowProviderFactory picks the export FeatureToggle asks for.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Dialogs;
using DebuggerShared.Visualizer.Dialogs.Options;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    public interface IOptionWindowProvider
    {
        /// <summary>
        /// The default comes from the static type at the call site, so a call through this
        /// interface uses this General even if an implementing class changes its own default.
        /// </summary>
        void ShowOptions(OptionsTabEnum initialTab = OptionsTabEnum.General);
    }

    /// <summary>
    /// Shared makes MEF build one instance per container and hand it to every importer; this export
    /// opens the window with only the tab.
    /// </summary>
    [FeatureExport(typeof(IOptionWindowProvider), true), PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionWindowProvider : IOptionWindowProvider
    {
        public void ShowOptions(OptionsTabEnum initialTab = OptionsTabEnum.General)
        {
            LiteOptionsWindow.ShowOptions(initialTab);
        }
    }

    [FeatureExport(typeof(IOptionWindowProvider), false), PartCreationPolicy(CreationPolicy.Shared)]
    public class FullOptionWindowProvider : IOptionWindowProvider
    {
        private readonly ICompareToolsFinder _compareToolsFinder;

        [ImportingConstructor]
        public FullOptionWindowProvider(ICompareToolsFinder compareToolsFinder)
        {
            _compareToolsFinder = compareToolsFinder;
        }

        public void ShowOptions(OptionsTabEnum initialTab = OptionsTabEnum.General)
        {
            // A new OptionsViewModel, holding the compare tools finder MEF passed to the
            // constructor, is built on every call, and the tab goes to both it and the window.
            LiteOptionsWindow.ShowOptions(new OptionsViewModel(initialTab, _compareToolsFinder), initialTab);
        }
    }
}
