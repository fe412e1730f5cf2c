/*
 * Adds the trace-message indicator to Visual Studio's status bar when started. Start walks the
 * main window's visual tree breadth first and takes the first element whose automation peer
 * reports a StatusBar control type. It then climbs to that element's enclosing DockPanel and
 * inserts a StatusBarIndicator bound to the shared view model. If no such panel is found, it logs
 * the failure and changes nothing.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using SolvaVex.Infrastructure.Common.Services;

using DebuggerShared.Helpers;
using DebuggerShared.Services.ErrorNotification;

using JetBrains.Annotations;

using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.UI
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StatusBarIconSpawner : IStartable
    {
        private readonly StatusBarIndicatorViewModel _viewModel;

        [ImportingConstructor]
        public StatusBarIconSpawner(StatusBarIndicatorViewModel viewModel)
        {
            try {
                _viewModel = viewModel;
            }
            catch (System.Exception ex) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void Start()
        {
            DockPanel statusBar = FindStatusBar();
            if (statusBar == null)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to find Visual Studio's status bar");
                return;
            }

            InjectIndicator(statusBar);
        }

        public bool CanWaitForIdle => false;

        private void InjectIndicator(DockPanel statusbar)
        {
            var indicator = new StatusBarIndicator
            {
                DataContext = _viewModel
            };
            DockPanel.SetDock(indicator, Dock.Right);
            // Index 0 makes the panel dock the indicator before the existing children, so it takes
            // the far right edge and does not become the last child that a DockPanel may stretch
            // to fill.
            statusbar.Children.Insert(0, indicator);
        }

        [CanBeNull]
        private static DockPanel FindStatusBar()
        {
            var statusBar = BreadthFirstSearch.GetBreadthFirstEnumerable<UIElement>(Application.Current.MainWindow, 1,
                    t => t.FindVisualChildren<UIElement>(true), 200000, 200000).Select(n => n.Node)
                .Select(n => new {Node = n, AutomationPeer = UIElementAutomationPeer.CreatePeerForElement(n)})
                .FirstOrDefault(n => n.AutomationPeer != null &&
                                     n.AutomationPeer.GetAutomationControlType() ==
                                     AutomationControlType.StatusBar);
            // Null when no status bar element was found, and Start treats a null result as failure
            // to locate the bar.
            return statusBar?.Node.TryFindParent<DockPanel>(null);
        }
    }
}
