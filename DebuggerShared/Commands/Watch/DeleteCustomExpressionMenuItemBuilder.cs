/*
 * Supplies a menu item builder for watch context data, shared through MEF, that hands the injected
 * delete command to its base and gives a fixed icon key and header.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.Watch
{
    /// <summary>
    /// With the Shared policy, the container hands every importer this same instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteCustomExpressionMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public DeleteCustomExpressionMenuItemBuilder(DeleteCustomExpressionWatchCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            // The context is ignored, so every watch item gets the same icon key.
            return "WatchMenu_RemoveCustomExpression";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Delete custom expression");
        }
    }
}
