using SolvaVex.Infrastructure.Common.Visualization;
using System.Collections.Generic;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.Infrastructure.Common.Features;

namespace DebuggerShared.Commands.Menus
{
    public interface ISimplifyContextMenuFactory
    {
        IEnumerable<MenuItemViewModel> GetContextMenuItems(ExpressionTextAndValue context);
        IEnumerable<MenuItemViewModel> GetWandMenuItems(ExpressionTextAndValue context);
    }
}
