/*
 * Builds the run-to-this-line menu entry for RunToThisLineQuickActionCommand, adding only its icon
 * key and header.
 */
using System.ComponentModel.Composition;
using EnvDTE;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class RunToThisLineQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        [ImportingConstructor]
        public RunToThisLineQuickActionMenuItemBuilder(RunToThisLineQuickActionCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActions_RunToThisLine";
        }

        /// <summary>
        /// Unlike the sibling builders, this header does not pass through
        /// MenuItemBuilder.MakeHeader; the string is converted to RichText implicitly.
        /// </summary>
        protected override RichText GetHeader(CaretContextData context)
        {
            return "Run to this _line";
        }
    }
}
