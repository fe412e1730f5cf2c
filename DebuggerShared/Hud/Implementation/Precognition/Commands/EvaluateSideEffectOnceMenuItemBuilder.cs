/*
 * Builds the bold "Evaluate <symbol name>" menu item for the evaluate-once command, with no icon
 * and with contextual priority.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class EvaluateSideEffectOnceMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public EvaluateSideEffectOnceMenuItemBuilder(EvaluateSideEffectOnceContextCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return null;
        }

        protected override Visualizer.ContextActions.RichText GetHeader(ExpressionTextAndValue context)
        {
            // The direct cast throws InvalidCastException, and reading Symbol.Name throws
            // NullReferenceException, for values that the command's CanExecuteImpl would reject.
            var valueWithSideEffect = (SideEffectCausingValue) context.Value;
            return MenuItemBuilder.MakeHeader("Evaluate {0}", isBold: true,
                args: valueWithSideEffect.Symbol.Name);
        }

        protected override MenuItemPriority GetPriority(ExpressionTextAndValue context)
        {
            return MenuItemPriority.Contextual;
        }
    }
}
