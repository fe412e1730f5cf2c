/*
 * Gathers every exported IMenuCommandItemsBuilder through MEF and flattens their menu items into
 * one sequence for registration.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Package.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class VsMenuCommandsProvider
    {
        private readonly IEnumerable<IMenuCommandItemsBuilder> _menuCommands;

        [ImportingConstructor]
        public VsMenuCommandsProvider([ImportMany] IEnumerable<IMenuCommandItemsBuilder> menuCommands)
        {
            try
            {
                _menuCommands = menuCommands;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", exception);
            }
        }

        public IEnumerable<MenuCommand> CreateCommands()
        {
            // SelectMany is lazy, so each builder's GetMenuItems iterator runs only when the
            // result is enumerated, and runs again on each new enumeration, creating new
            // MenuCommand objects each time.
            return _menuCommands.SelectMany(builder => builder.GetMenuItems());
        }
    }
}
