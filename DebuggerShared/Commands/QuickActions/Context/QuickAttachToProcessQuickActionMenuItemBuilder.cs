/*
 * Builds the quick-attach menu entry around the imported QuickAttachToProcessQuickActionCommand,
 * so its availability follows that command's design-mode check. Only the icon key and header text
 * are set here.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class QuickAttachToProcessQuickActionMenuItemBuilder
        : OzCommandMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// MEF injects the shared command instance, the single one its Shared creation policy gives
        /// per container.
        /// </summary>
        [ImportingConstructor]
        public QuickAttachToProcessQuickActionMenuItemBuilder(QuickAttachToProcessQuickActionCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActions_QuickAttach";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MenuItemBuilder.MakeHeader("_Quick attach");
        }
    }
}
