/*
 * Contributes the About menu command, which calls the presenter's ShowAboutWindow when chosen and
 * stays visible in the lite version.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AboutWindow : MenuCommandBuilderBase
    {
        private readonly IAboutWindowPresenter _aboutWindowPresenter;

        [ImportingConstructor]
        public AboutWindow(IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                _aboutWindowPresenter = aboutWindowPresenter;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // The presenter method is passed as the command handler, so the About window opens
            // only when the item is invoked, not while the menu is being built.
            yield return GetMenuItem(SolvaVexCommands.About, _aboutWindowPresenter.ShowAboutWindow);
        }

        /// <summary>
        /// Returning true keeps this item in the menu when the lite version is running.
        /// </summary>
        protected override bool VisibleOnLiteVersion()
        {
            return true;
        }
    }
}
