/*
 * Adds a feedback menu item that opens the feedback site through UrlNavigator when chosen.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Services;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SolvaVexFeedback : MenuCommandBuilderBase
    {
        private const string SolvaVexFeedbackSite = "http://feedback.example";

        [ImportingConstructor]
        public SolvaVexFeedback(IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // The site is opened only when the item is invoked.
            yield return GetMenuItem(SolvaVexCommands.SolvaVexFeedback, () => UrlNavigator.GoToUrl(SolvaVexFeedbackSite));
        }
    }
}
