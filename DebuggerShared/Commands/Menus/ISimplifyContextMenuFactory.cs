/*
 * Produces two separate sets of menu item view models, for the context menu and the wand menu,
 * from one expression context.
 */
using System.Collections.Generic;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Menus
{
    public interface ISimplifyContextMenuFactory
    {
        IEnumerable<MenuItemViewModel> GetContextMenuItems(ExpressionTextAndValue context);
        IEnumerable<MenuItemViewModel> GetWandMenuItems(ExpressionTextAndValue context);
    }
}
