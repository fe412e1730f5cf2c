/*
 * Builds the show-next-statement menu entry. ShowNextStatementQuickActionCommand keeps enablement
 * and execution, and this class supplies only the icon key and the header made by
 * MenuItemBuilder.MakeHeader.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowNextStatementQuickActionMenuBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// The command arrives through MEF's importing constructor and is handed to the base
        /// builder.
        /// </summary>
        [ImportingConstructor]
        public ShowNextStatementQuickActionMenuBuilder(ShowNextStatementQuickActionCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActions_ShowNextStatement";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MenuItemBuilder.MakeHeader("Show _next statement");
        }
    }
}
