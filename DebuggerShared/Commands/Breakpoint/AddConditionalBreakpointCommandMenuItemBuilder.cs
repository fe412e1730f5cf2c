/*
 * Builds the context-menu item for adding a conditional breakpoint and is exported through MEF as
 * one shared instance. Its header is the expression text followed by a {0} slot, which MakeHeader
 * fills with the condition.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.Breakpoint
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class AddConditionalBreakpointCommandMenuItemBuilder : OzCommandMenuItemBuilder<AddConditionalBreakpointContextData>
  {
    [ImportingConstructor]
    public AddConditionalBreakpointCommandMenuItemBuilder(AddConditionalBreakpointCommand command) : base(command)
    {
    }

    protected override string GetIcon(AddConditionalBreakpointContextData context)
    {
      return "QuickActionsAddBreakpointCondition";
    }

    protected override RichText GetHeader(AddConditionalBreakpointContextData context)
    {
      return MenuItemBuilder.MakeHeader(context.ExpressionText + "{0}", false, context.Condition);
    }
  }
}
