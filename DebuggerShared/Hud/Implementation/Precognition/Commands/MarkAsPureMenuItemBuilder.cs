/*
 * Builds the non-bold "Always Evaluate <symbol name> Without Asking Me" menu item for the
 * mark-as-pure command, with no icon.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MarkAsPureMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public MarkAsPureMenuItemBuilder(MarkAsPureContextCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return null;
        }

        protected override Visualizer.ContextActions.RichText GetHeader(ExpressionTextAndValue context)
        {
            // The cast and the read of Symbol.Name throw for values that the command's
            // CanExecuteImpl rejects, such as a value whose symbol is null.
            var valueWithSideEffect = (SideEffectCausingValue) context.Value;
            return MenuItemBuilder.MakeHeader("Always Evaluate {0} Without Asking Me", isBold: false,
                args: valueWithSideEffect.Symbol.Name);
        }
    }
}
