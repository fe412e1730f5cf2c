/*
 * Builds the menu entry for the property-setter tracepoint command, with a tracepoint icon, the
 * diagnostic-logging priority and a header naming the property.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateTracepointOnPropertySetDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public CreateTracepointOnPropertySetDeclarationMenuItemBuilder(CreateTracepointOnPropertySetDeclarationCommand command) : base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The cast throws InvalidCastException unless the declaration is a property, which
            // matches the only declarations the paired command accepts.
            var propertyDeclaration = (Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax)context.Declaration;

            // Takes the name from the property's identifier in the syntax rather than from
            // context.Name; a property Count fills the {0} of "_Trace every set of {0}" with
            // "Count".
            return MenuItemBuilder.MakeHeader("_Trace every set of {0}", false, propertyDeclaration.Identifier.Text);
        }
        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            return MenuItemPriority.Diag_logging;
        }
    }
}
