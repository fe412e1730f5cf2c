/*
 * Builds the menu entry for removing all breakpoints in a type, with a remove-breakpoint icon and
 * a fixed header; the injected command decides availability and does the deletion.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RemoveAllBreakpointsInClassDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public RemoveAllBreakpointsInClassDeclarationMenuItemBuilder(RemoveAllBreakpointsInClassDeclarationCommand command) : base(command)
        {
        }
        protected override string GetIcon(DeclarationContextData context)
        {
            return "QuickActions_RemoveBreakpoint";
        }
        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The header is the same for every type declaration, including structs and interfaces,
            // and converts implicitly to RichText.
            return "_Remove all Breakpoints in class";
        }
    }
}
