/*
 * Binds the generic edit-breakpoint command to the setter breakpoint editor and exports the closed
 * type so that MEF can inject it into SetterEditBreakpointMenuItemBuilder.
 */
namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using System.ComponentModel.Composition;
    using DebuggerShared.UI.AddSetterBreakpoints;
    using DebuggerShared.Visualizer.TracePoints;

    [Export]
    public class SetterCommand : EditBreakpointCommand<SetterBreakpointWindowController, SetterBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public SetterCommand(SetterBreakpointWindowController controller) : base(controller)
        {
        }
    }
}
