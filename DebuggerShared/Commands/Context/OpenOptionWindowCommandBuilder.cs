/*
 * Supplies the icon key and header for the menu entry that runs OpenOptionWindowCommand. No other
 * getters are overridden, so the item is never checked and has no gesture text or behavior. It is
 * visible only when the command's CanExecute accepts the context in the base class's sealed Build.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
 using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class OpenOptionWindowCommandBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public OpenOptionWindowCommandBuilder(OpenOptionWindowCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "MagicGlancePreferences";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MakeHeader("Customize SolvaVex experience", false);
        }
    }
}
