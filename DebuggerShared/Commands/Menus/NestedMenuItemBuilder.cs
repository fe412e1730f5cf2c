/*
 * Builds a submenu item whose entries come from GetChildren. The submenu is collapsed when none of
 * its children is visible.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DebuggerShared.Commands.Menus
{
    public abstract class NestedMenuItemBuilder<T> : MenuItemBuilder<T>
        where T : class
    {
        protected abstract IEnumerable<MenuItemViewModel> GetChildren(T context);

        /// <summary>
        /// Sealed so that every nested builder keeps the visibility check and the submenu wiring.
        /// </summary>
        public sealed override MenuItemViewModel Build(T context)
        {
            if (!IsVisible(context))
            {
                return new MenuItemViewModel
                {
                    Visibility = Visibility.Collapsed
                };
            }

            var menuItemViewModel = base.Build(context);
            menuItemViewModel.MenuItemType = MenuItemType.Submenu;
            menuItemViewModel.Children = GetChildren(context);

            return menuItemViewModel;
        }

        protected virtual bool IsVisible(T context)
        {
            // The default check calls GetChildren, so Build runs it twice per build, once here and
            // once for Children. For example, all-collapsed or empty children give false, and the
            // submenu collapses.
            var children = GetChildren(context);
            return children.Any(m => m.Visibility == Visibility.Visible);
        }
    }
}
