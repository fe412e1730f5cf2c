/*
 * Builds the menu entry for the method-entry tracepoint command: a tracepoint icon, a header
 * naming the declaration and the diagnostic-logging priority.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public class CreateTracepointOnMethodEntryDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public CreateTracepointOnMethodEntryDeclarationMenuItemBuilder(CreateTracepointOnMethodEntryDeclarationCommand command) : base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // MakeHeader receives the declaration name as the value for the {0} placeholder in the
            // header text.
            return MenuItemBuilder.MakeHeader("_Trace every entry to {0}", false, context.Name);
        }

        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            // Same priority as the property-setter tracepoint and exception-details entries, so
            // they sort together.
            return MenuItemPriority.Diag_logging;
        }
    }
}
