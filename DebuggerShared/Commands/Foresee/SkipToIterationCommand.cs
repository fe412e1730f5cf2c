/*
 * Adds a "Run to item" entry to the watch tree menu, together with the command behind it. The
 * command reads the single selected node, which must be an ExpressionTreeNode, and takes its
 * IndexWithinRoot. That index and the foreach statement currently shown by the foreach
 * visualization controller go to the skip-to-iteration controller, first to check the step and
 * then to perform it.
 */
namespace DebuggerShared.Commands.Foresee
{
    using System;
    using System.ComponentModel.Composition;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using SafeDebuggerShared.Services.Telemetries;
    using DebuggerShared.Visualizer.ForEach;
    using DebuggerShared.Visualizer.Factory;
    using DebuggerShared.Visualizer.WatchTree.Model;
    using SolvaVex.Infrastructure.Common.Events; 

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class SkipToIterationMenuItemBuilder : DebuggerShared.Commands.Menus.OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public SkipToIterationMenuItemBuilder(SkipToIterationCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            // Icon key and header text for the menu entry; the command comes from the base
            // constructor.
            return "WatchMenu_SkipToItem";
        }

        protected override Visualizer.ContextActions.RichText GetHeader(WatchContextData context)
        {
            return "Run to item";
        }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class SkipToIterationCommand : OzCommand<WatchContextData>
    {
        private readonly SkipToIterationController _skipToIterationController;
        private readonly ForEachVisualizationController _foreachController;

        [ImportingConstructor]
        public SkipToIterationCommand(
            ForEachVisualizationController foreachController,
            SkipToIterationController skipToIterationController)
        {
            try
            {
                _foreachController = foreachController;
                _skipToIterationController = skipToIterationController;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
                // Sometimes an exception occurs in the constructor, for some reason we aren't sure yet
            }
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureSkipToIteration;
        }

        protected override bool CanExecuteImpl(WatchContextData context)
        {
            // A missing node or a node of any other type gives null here, so the command is
            // disabled.
            var watch = context.GetSingleNodeOrNull() as ExpressionTreeNode;
            return watch != null && _skipToIterationController.CanSkipToIteration(_foreachController.GetCurrentlyViewedForeachStatement(), watch.IndexWithinRoot);
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            // A direct cast stands where the guard used as, and the same lookup of the current
            // foreach statement feeds SkipToIteration.
            var watch = (ExpressionTreeNode)context.GetSingleNodeOrNull();
            _skipToIterationController.SkipToIteration(_foreachController.GetCurrentlyViewedForeachStatement(), watch.IndexWithinRoot);
        }
    }
}
