/*
 * Builds the step-into-specific menu entry for StepIntoSpecificQuickActionCommand. Its enablement
 * depends on that command's caret and availability checks, and this builder adds only the icon key
 * and header.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class StepIntoSpecificQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// MEF injects the shared command instance and passes it to the base builder.
        /// </summary>
        [ImportingConstructor]
        public StepIntoSpecificQuickActionMenuItemBuilder(StepIntoSpecificQuickActionCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActions_StepIntoSpecific";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MenuItemBuilder.MakeHeader("_Step into specific");
        }
    }
}
