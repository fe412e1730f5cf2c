/*
 * Menu item kinds: Command, Submenu or Seperator, named as they stand.
 */
namespace DebuggerShared.Commands.Menus
{
    public enum MenuItemType
    {
        Command,

        Submenu,

        Seperator
    }
}
