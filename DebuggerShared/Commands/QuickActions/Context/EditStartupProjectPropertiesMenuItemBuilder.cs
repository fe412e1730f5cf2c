/*
 * Supplies the menu item for EditStartupProjectPropertiesVsCommand; that command decides
 * enablement and execution. This builder sets only the icon key, the same one the start-debugging
 * items use, and the header text.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class EditStartupProjectPropertiesMenuItemBuilder : OzCommandMenuItemBuilder<VsCommandContextData>
    {
        [ImportingConstructor]
        public EditStartupProjectPropertiesMenuItemBuilder(EditStartupProjectPropertiesVsCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(VsCommandContextData context)
        {
            return "QuickActions_StartDebugging";
        }

        protected override RichText GetHeader(VsCommandContextData context)
        {
            return MenuItemBuilder.MakeHeader("Edit Startup Project Properties");
        }
    }
}
