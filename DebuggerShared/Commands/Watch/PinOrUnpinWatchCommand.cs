/*
 * Pins or unpins one watch value in the pinned visualization, passing the internal name of the
 * tree's root value along with it. Three other commands are held only to be tested: this command
 * is hidden whenever adding to the tracepoint under edit, adding to the conditional breakpoint
 * under edit, or showing the exception trail could run on the same selection. Running it checks
 * the node's current pinned state, asks PinnedVisualizationController to add or remove the shown
 * value, then refreshes the node's pinned flag.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.Pinned;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;
using ISolvaVexExceptionDetails = DebuggerShared.Services.Exceptions.ISolvaVexExceptionDetails;
using DebugValue = DebuggerShared.DebugValue;
using DebuggerShared.Commands.Watch;
using System;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class PinOrUnpinWatchCommand : WatchCommand
    {
        /// <summary>
        /// Holds the pinned values; AddValue and RemoveValue each take the value plus the root's
        /// internal name.
        /// </summary>
        private readonly PinnedVisualizationController _controller;
        /// <summary>
        /// These three commands are only queried in CanExecuteImpl and are never run from this
        /// class.
        /// </summary>
        private readonly AddToTracepointCurrentlyEditedBreakpointCommand _addToTracepointCurrentlyEditedBreakpointCommand;
        private readonly AddToCurrentlyEditedConditionalBreakpointCommand _addToCurrentlyEditedConditionalBreakpointCommand;
        private readonly ShowExceptionTrailContextCommand _showExceptionTrailContextCommand;

        [ImportingConstructor]
        public PinOrUnpinWatchCommand(PinnedVisualizationController controller,
            AddToTracepointCurrentlyEditedBreakpointCommand addToTracepointCurrentlyEditedBreakpointCommand,
            AddToCurrentlyEditedConditionalBreakpointCommand addToCurrentlyEditedConditionalBreakpointCommand,
                                      ShowExceptionTrailContextCommand showExceptionTrailContextCommand)
        {
            try
            {
            _controller = controller;
            _addToTracepointCurrentlyEditedBreakpointCommand = addToTracepointCurrentlyEditedBreakpointCommand;
            _showExceptionTrailContextCommand = showExceptionTrailContextCommand;
            _addToCurrentlyEditedConditionalBreakpointCommand = addToCurrentlyEditedConditionalBreakpointCommand;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeaturePinOrUnpin;
        }

        /// <summary>
        /// One shown debug value, under a root that holds one; the row offers adding to the currently
        /// edited tracepoint or condition, or the exception trail, instead, where one of those applies.
        /// </summary>
        protected override bool CanExecuteImpl(WatchContextData context)
        {
            var watchTreeNode = context.GetSingleNodeOrNull();
            // The root must show a DebugValue; a root showing no value gives null from
            // SingleOrDefault, which fails the is test.
            if (watchTreeNode == null || context.SelectedNodes.Count() != 1
                || !(watchTreeNode.Tree.Root.GetValuesShownInNode().SingleOrDefault() is DebugValue))
            {
                return false;
            }

            var etav = context.GetSingleExpressionTextAndValue();
            return !_addToTracepointCurrentlyEditedBreakpointCommand.CanExecute(context)
                && !_addToCurrentlyEditedConditionalBreakpointCommand.CanExecute(context)
                && (etav == null || !_showExceptionTrailContextCommand.CanExecute(etav));
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            var watchTreeNode = context.SelectedNodes.Single();
            var dataValue = watchTreeNode.GetValuesShownInNode().Single(); 

            var root = watchTreeNode.Tree.Root;
            // The root's internal name is passed with every add and remove, tying the pinned value
            // to its root expression.
            DebugValue rootValue = (DebugValue) root.GetValuesShownInNode().Single();

            if (watchTreeNode.IsPinned)
            {
                _controller.RemoveValue(dataValue, rootValue.InternalName);
            }
            else
            {
                _controller.AddValue(dataValue, rootValue.InternalName);
            }

            // Refreshing afterwards keeps the node's IsPinned, which the next run reads to choose
            // between add and remove, in step with the controller.
            watchTreeNode.RefreshIsPinned();
        }
    }
}
