/*
 * Adds the Options menu command, which opens the options through the provider chosen by
 * OptionWindowProviderFactory.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionsWindowBuilder : MenuCommandBuilderBase
    {
        private readonly IOptionWindowProvider _optionWindowProvider;

        [ImportingConstructor]
        public OptionsWindowBuilder(IAboutWindowPresenter aboutWindowPresenter, OptionWindowProviderFactory optionWindowProviderFactory) : base(aboutWindowPresenter)
        {
            try
            {
                // The provider is resolved once, at construction, from the shared factory.
                _optionWindowProvider = optionWindowProviderFactory.GetOptionWindowProvider();
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // The lambda reads the field when the command runs, not when the menu is built.
            yield return GetMenuItem(SolvaVexCommands.Options, () => _optionWindowProvider.ShowOptions());
        }

        /// <summary>
        /// Returning true keeps Options in the menu when the lite version is running.
        /// </summary>
        protected override bool VisibleOnLiteVersion()
        {
            return true;
        }
    }
}
