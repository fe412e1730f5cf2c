/*
 * Generic menu item for editing a breakpoint. It pairs an EditBreakpointCommand with the
 * breakpoint icon and a default label, and its type parameters must match the command's. It is not
 * discoverable itself: the conditional and setter builders close it, export it and override the
 * header.
 */
namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using System.ComponentModel.Composition;
    using DebuggerShared.Commands.Context;
    using DebuggerShared.Commands.Menus;
    using DebuggerShared.Commands.QuickActions.Tracepoint;
    using DebuggerShared.UI.AddSetterBreakpoints;
    using DebuggerShared.Visualizer.ContextActions;

    [PartNotDiscoverable]
    public class EditBreakpointMenuItemBuilder<TController, TViewModel> : OzCommandMenuItemBuilder<BreakpointContext>
        where TController : BreakpointEditorWindowControllerBase<DebuggerShared.Services.BreakpointInfo, TViewModel>
        where TViewModel : DebuggerShared.UI.BreakpointViewModelBase<DebuggerShared.Services.BreakpointInfo>
    {
        [ImportingConstructor]
        public EditBreakpointMenuItemBuilder(EditBreakpointCommand<TController, TViewModel> command) : base(command)
        {
        }

        /// <summary>
        /// Shared by every edit item, whatever the breakpoint kind.
        /// </summary>
        protected override string GetIcon(BreakpointContext context)
        {
            return "QuickActions_Breakpoint";
        }

        /// <summary>
        /// Default label for a subclass that doesn't override it.
        /// </summary>
        protected override RichText GetHeader(BreakpointContext context)
        {
            return new RichText(new RichTextFragment("_Edit Breakpoint"));
        }
    }
}
