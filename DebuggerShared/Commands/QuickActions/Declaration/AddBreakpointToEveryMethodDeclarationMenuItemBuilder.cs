/*
 * Builds the quick-action menu entry for the add-breakpoint-to-every-member command, supplying a
 * fixed header and icon key; the command injected through MEF decides availability and performs
 * the action.
 */
using System.ComponentModel.Composition;
using Dbg = EnvDTE.Debugger;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services;
using DebuggerShared.ContextActions.DeclarationActions;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public class AddBreakpointToEveryMethodDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public AddBreakpointToEveryMethodDeclarationMenuItemBuilder(AddBreakpointToEveryMethodDeclarationCommand command) : base(command)
        {
        }

        protected override Visualizer.ContextActions.RichText GetHeader(DeclarationContextData context)
        {
            // The string converts implicitly to RichText, and the header is the same for every
            // declaration without naming the type.
            return "Add _Breakpoint to every member in class";
        }
        protected override string GetIcon(DeclarationContextData context)
        {
            return "QuickActionsAddBreakpoint";
        }
    }
}
