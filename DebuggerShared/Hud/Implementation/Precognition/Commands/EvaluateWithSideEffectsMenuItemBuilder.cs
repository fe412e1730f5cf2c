/*
 * Builds the "Evaluate Entire Statement" menu item for the with-side-effects command, with no
 * icon.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Hud;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class EvaluateWithSideEffectsMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public EvaluateWithSideEffectsMenuItemBuilder(EvaluateWithSideEffectsContextCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return null;
        }

        /// <summary>
        /// The header takes no arguments, so this builder never casts or reads the context value.
        /// GetPriority is not overridden, so the base class decides the priority.
        /// </summary>
        protected override Visualizer.ContextActions.RichText GetHeader(ExpressionTextAndValue context)
        {

            return MenuItemBuilder.MakeHeader("Evaluate Entire Statement");
        }
    }
}
