/*
 * Adds a "Compare This" entry for a watched expression and its value. Execution is delegated to
 * the selection-for-comparison command passed to the base builder.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.WatchTree.UI;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CompareMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public CompareMenuItemBuilder(SelectForComparisonCommand selectForComparisonCommand, ComparisonOrchestrator comparisonOrchestrator) 
            : base(selectForComparisonCommand)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "QuickActions_CompareWithLeftSide";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            // The string literal is converted implicitly to RichText, so the header is shown
            // without the formatting that MakeHeader applies.
            return "Compare This";
        }
    }
}
