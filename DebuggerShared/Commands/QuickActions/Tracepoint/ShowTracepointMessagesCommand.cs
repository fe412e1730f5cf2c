/*
 * Opens the tracepoint messages visualizer through the injected TracepointsVisualizerEngine.
 * Unlike the context-bound quick actions, it derives from the untyped OzCommand, is always
 * executable and ignores its command parameter.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    /// <summary>
    /// Opens the tracepoints message window
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowTracepointMessagesCommand : OzCommand
    {
        private readonly StatusBarIndicatorModel _model;
        private readonly TracepointsVisualizerEngine _visualizerEngine;

        /// <summary>
        /// UsedImplicitly tells JetBrains analysis that this constructor is called by MEF through
        /// reflection, not from code.
        /// </summary>
        [ImportingConstructor]
        [UsedImplicitly]
        public ShowTracepointMessagesCommand(
            StatusBarIndicatorModel model,
            TracepointsVisualizerEngine visualizerEngine)
        {
            // Construction failures are logged without showing the error UI, leaving the fields
            // unset instead of failing MEF composition.
            try
            {
                _model = model;
                _visualizerEngine = visualizerEngine;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        #region Overrides of OzCommand

        /// <summary>
        /// No state or parameter is checked, so the command stays enabled in every debugger mode.
        /// </summary>
        public override bool CanExecute(object unused)
        {
            return true;
        }

        public override void Execute(object unused)
        {
            // Opens the visualizer without passing it any data from the command parameter.
            _visualizerEngine.Show();
        }
        #endregion
    }
}
