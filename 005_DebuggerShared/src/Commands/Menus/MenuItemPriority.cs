/*
 * Integer priorities spaced ten apart, from Default 0 up to Contextual 40.
 */
namespace DebuggerShared.Commands.Menus
{
    public enum MenuItemPriority : int
    {
        Default = 0,
        Normal = 10,
        Break = 20,
        Analysis = 30,
        Contextual = 40,
    }
}
