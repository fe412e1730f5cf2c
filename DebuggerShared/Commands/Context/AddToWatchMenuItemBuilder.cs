/*
 * Builds the context-menu item for the add-to-watch command. The base OzCommandMenuItemBuilder
 * receives that command from MEF, and this class supplies the "Glasses" icon key and a header
 * naming the expression.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddToWatchMenuItemBuilder :
        OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public AddToWatchMenuItemBuilder(AddToWatchContextCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "Glasses";
        }

        /// <summary>
        /// The expression text, with debugger type-proxy text removed, replaces {0}, so the menu
        /// shows exactly what the watch will receive.
        /// </summary>
        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MenuItemBuilder.MakeHeader("Add to watch: {0}", false,
                DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(context.ExpressionText));
        }
    }
}
