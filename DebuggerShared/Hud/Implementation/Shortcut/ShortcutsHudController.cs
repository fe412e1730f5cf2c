/*
 * HUD controller for the shortcuts window, driven by ShortcutsHandler. On open it clears the HUD,
 * runs the base update if enabled, then raises ShortcutsWindowUpdated so the view model rebuilds
 * its list. On close it clears everything. Its InitiateHudUpdate override only clears, so the base
 * update runs only through the open event.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;

#endregion

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShortcutsHudController : SimpleHudVisualizationController
    {
        public event EventHandler ShortcutsWindowUpdated = delegate { };

        private readonly ShortcutsHandler _shortcutsHandler;

        private readonly ShortcutsViewModel _viewModel;

        [ImportingConstructor]
        public ShortcutsHudController(OpenTextViewCollection openTextViewCollection, DebugController debugController, ShortcutsHandler shortcutsHandler, DelayedDispatcherActionRunner delayedActionRunner, ShortcutsVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory)
          : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {

                _shortcutsHandler = shortcutsHandler;
                try
                {
                    _shortcutsHandler.OpenShortcutWindow += OnOpenShortcutWindow;
                    // Closing hides the window by clearing every HUD element.
                    _shortcutsHandler.CloseShortcutWindow += (sender, args) => { ClearAll(); };
                }
                catch (Exception e)
                {
                    Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                }
            }
            catch (Exception exp)
            {
                Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", exp);
            }
        }

        /// <summary>
        /// The order matters: the HUD is cleared first, then the base update runs, and listeners
        /// are notified last, so they rebuild after the HUD content is fresh.
        /// </summary>
        private void OnOpenShortcutWindow(object sender, EventArgs eventArgs)
        {
            ClearAll();

            if (IsEnabled)
                base.InitiateHudUpdate();

            ShortcutsWindowUpdated.Raise(this);
        }

        /// <summary>
        /// Calls through the virtual method, including any from the base class, clear the HUD
        /// instead of updating it.
        /// </summary>
        protected override void InitiateHudUpdate()
        {
            ClearAll();
        }

        /// <summary>
        /// Yields nothing for null parse data. Otherwise it yields exactly one node, the root of
        /// the whole syntax tree.
        /// </summary>
        protected override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
        {
            if (parseData == null) yield break;
            yield return parseData.SyntaxTree.GetRoot();
        }
    }
}
