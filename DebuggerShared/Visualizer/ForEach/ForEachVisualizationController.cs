/*
 * Drives the foreach tool window through debugger mode changes. When the debugger returns to
 * design mode, it first has the shared skip controller end any skip in progress. It then forgets
 * the last break state, detaches the window's control from its loop data and hides the window.
 * Every break-state change also hides the window. The loop data on display is kept only by the
 * control in the tool window, so callers read it through that control.
 */
using System;
using System.ComponentModel.Composition;
using EnvDTE;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ToolWindows;
using DebuggerShared.UI;

namespace DebuggerShared.Visualizer.ForEach
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ForEachVisualizationController : IVisualizationController
    {
        /// <summary>
        /// Break state handed to per-loop item loading; set back to null on entering design mode.
        /// </summary>
        private DebuggerBreakStateData _lastState;
        private readonly SkipToIterationController _skipToIterationController;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        [ImportingConstructor]
        public ForEachVisualizationController(SideEffectAnalyzer sideEffectAnalyzer,
            SkipToIterationController skipToIterationController)
        {
            // A failure while storing the imports is only logged, so MEF composition still yields
            // an instance.
            try
            {
                _sideEffectAnalyzer = sideEffectAnalyzer;
                _skipToIterationController = skipToIterationController;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void OnEnterDesignMode(dbgEventReason reason)
        {
            // Ending the skip here switches the user's breakpoints back on and deletes the
            // temporary ones, even when the session stops before the target iteration is reached.
            _skipToIterationController.OnBeforeEnterDesignMode();
            _lastState = null;
            GetForeachControl().Disassociate();
            Clear();
        }

        public ForeachStatementData GetCurrentlyViewedForeachStatement()
        {
            return (GetForeachControl().ForeachData);
        }

        private static DebuggerShared.Visualizer.ForEach.Control.ForEachControl GetForeachControl()
        {
            return ToolWindowFactory.GetToolWindow<Visualizer.ForEach.Control.ForEachControl>().ContentControl;
        }

        public void OnEnterRunMode(dbgEventReason reason)
        {
        }

        public void OnBufferChanged(string filePath)
        {
        }

        public void OnBufferChangedDelayed()
        {
        }

        public void OnBreakStateChanged(DebuggerBreakStateData newState)
        {
            var isForEachVisualizationEnabled = ElviRioSettings.Default.IsForEachVisualizationEnabled;
            
            Clear();
        }

        private void Clear()
        {
            var toolwindow = ToolWindowFactory.GetToolWindow<Visualizer.ForEach.Control.ForEachControl>();
            // The window may not exist yet, in which case nothing is hidden.
            toolwindow?.WindowFrame.Hide();
        }

        private void LoadAllItemsIfPossible(System.Collections.Generic.IEnumerable<ForeachStatementData> foreachList, bool allowSideEffects)
        {
            foreach (var foreachStatementData in foreachList)
            {
                foreachStatementData.LoadAllItemsIfPossible(allowSideEffects, _lastState);
            }
        }
    }
}
