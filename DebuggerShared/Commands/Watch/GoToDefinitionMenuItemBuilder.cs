/*
 * Builds the Go to definition context-menu entry, whose context is an ExpressionTextAndValue
 * rather than watch selection data; enablement and navigation come from
 * GoToMemberDefinitionContextCommand handed to the base builder, and this class adds only the icon
 * key and header.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.Watch;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class GoToDefinitionMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public GoToDefinitionMenuItemBuilder(GoToMemberDefinitionContextCommand command) :base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "WatchMenu_GoToDefinition";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MakeHeader("Go to definition");
        }
    }
}
