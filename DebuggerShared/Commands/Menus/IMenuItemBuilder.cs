/*
 * Builds a menu item view model from a context of type T; InheritedExport makes every implementer
 * a MEF export under this interface.
 */
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using log4net;

namespace DebuggerShared.Commands.Menus
{
    [InheritedExport]
    public interface IMenuItemBuilder<in T> where T : class
    {
        MenuItemViewModel Build(T context);
    }
}
