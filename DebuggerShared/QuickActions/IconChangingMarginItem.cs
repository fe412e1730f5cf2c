/*
 * Margin item whose icon follows the first emphasized menu entry, in the priority order MarginItem
 * gives them, and falls back to the icon set on the item when none is emphasized.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Commands.Menus;
namespace DebuggerShared.QuickActions {
    public class IconChangingMarginItem : MarginItem {
        public IconChangingMarginItem(IEnumerable<MenuItemViewModel> viewModels) : base(viewModels) {}

        public override string IconUri {
            get {
                var emphasized = MenuItemViewModels.FirstOrDefault( vm => vm.IsEmphasized == true );
                return emphasized != null ? emphasized.Icon : base.IconUri;
            }
        }
    }
}
