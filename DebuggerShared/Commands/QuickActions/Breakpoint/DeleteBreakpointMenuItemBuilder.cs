/*
 * Builds the delete item for a breakpoint, labels it by the breakpoint's kind and runs
 * DeleteBreakpointCommand.
 */
namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using System.ComponentModel.Composition;
    using DebuggerShared.Commands.Menus;
    using DebuggerShared.Commands.QuickActions.Tracepoint;
    using DebuggerShared.UI;
    using DebuggerShared.Visualizer.ContextActions;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteBreakpointMenuItemBuilder : OzCommandMenuItemBuilder<BreakpointContext>
    {
        [ImportingConstructor]
        public DeleteBreakpointMenuItemBuilder(DeleteBreakpointCommand command) : base(command)
        {
        }

        /// <summary>
        /// Every kind gets the same icon; only the header varies.
        /// </summary>
        protected override string GetIcon(BreakpointContext context)
        {
            return "QuickActions_RemoveBreakpoint";
        }

        /// <summary>
        /// Setter is tested before Conditional, and any other kind falls back to the plain label.
        /// The returned strings convert implicitly to RichText. AdditionalData is dereferenced
        /// without a null check, so it must be set.
        /// </summary>
        protected override RichText GetHeader(BreakpointContext context)
        {
            if (context.Value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter))
            {
                return "_Delete Setter Breakpoint";

            }
            if (context.Value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Conditional))
            {
                return "_Delete Conditional Breakpoint";

            }
            return "_Delete Breakpoint";
        }
    }
}
