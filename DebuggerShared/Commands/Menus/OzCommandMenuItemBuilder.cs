/*
 * Builds menu items bound to an OzCommand. The item collapses when the command cannot execute for
 * the context. Otherwise the context becomes the CommandParameter, so clicking the item runs the
 * command on it.
 */
using System.Windows;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.Menus
{
    public abstract class OzCommandMenuItemBuilder<T> : MenuItemBuilder<T> where T : class
    {
        protected OzCommandMenuItemBuilder(OzCommand command)
        {
            Command = command;
        }

        /// <summary>
        /// Set once in the constructor and shared by every item this builder produces.
        /// </summary>
        protected OzCommand Command { get; private set; }

        public sealed override MenuItemViewModel Build(T context)
        {
            // The collapsed model carries no icon or header. CreateControl still produces a hidden
            // MenuItem from it.
            if (!Command.CanExecute(context))
            {
                return new MenuItemViewModel
                {
                    Visibility = Visibility.Collapsed
                };
            }

            var menuItemViewModel = base.Build(context);
            menuItemViewModel.MenuItemType = MenuItemType.Command;
            menuItemViewModel.Command = Command;
            // Passing the context here is what later hands it to the command's execute path when
            // the item is clicked.
            menuItemViewModel.CommandParameter = context;

            return menuItemViewModel;
        }
    }
}
