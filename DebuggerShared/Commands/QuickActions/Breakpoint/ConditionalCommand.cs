/*
 * Binds the generic edit-breakpoint command to the conditional breakpoint editor and exports it,
 * because MEF injects this closed type and not the non-discoverable base.
 */
namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using System.ComponentModel.Composition;
    using DebuggerShared.Commands.QuickActions.Tracepoint;
    using DebuggerShared.UI.AddSetterBreakpoints;

    [Export]
    public class ConditionalCommand : EditBreakpointCommand<ConditionalBreakpointEditorWindowController, ConditionalBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public ConditionalCommand(ConditionalBreakpointEditorWindowController controller) : base(controller)
        {
        }
    }
}
