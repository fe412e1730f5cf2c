/*
 * Supplies the menu entry for the value-in-all-instances command, naming the field or property in
 * its header. Availability and execution come from the command passed to the base builder.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.DumpHeapVisualizer;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowValueInAllInstancesDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public ShowValueInAllInstancesDeclarationMenuItemBuilder(ShowValueInAllInstancesDeclarationCommand command) : base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "QuickActions_ShowValueInAllInstances";
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The member name is placed in the header, for example "Show values of Total in all
            // instances".
            return MenuItemBuilder.MakeHeader("Show _values of {0} in all instances", false, context.Name);
        }

        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            // This uses the same rank name as a function call applied at the caret, which places
            // it among those items.
            return MenuItemPriority.HoverableFunctionCallOnCaret;
        }
    }
}
