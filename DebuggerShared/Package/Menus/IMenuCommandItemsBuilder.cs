/*
 * One builder of menu commands. Every implementation is a MEF export through the inherited export
 * below, so VsMenuCommandsProvider imports all of them without each carrying an Export.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;

namespace DebuggerShared.Package.Menus
{
    [InheritedExport]
    public interface IMenuCommandItemsBuilder
    {
        IEnumerable<MenuCommand> GetMenuItems();
    }
}
