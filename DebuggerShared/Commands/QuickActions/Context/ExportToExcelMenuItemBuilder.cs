/*
 * Adds an "Export To Excel" entry for a watched expression and value, with execution and
 * availability left to the injected export command.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Export;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExportToExcelMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public ExportToExcelMenuItemBuilder(ExportToExcelCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "ic_excel";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            // The plain string converts implicitly to the RichText header.
            return "Export To Excel";
        }
    }
}
