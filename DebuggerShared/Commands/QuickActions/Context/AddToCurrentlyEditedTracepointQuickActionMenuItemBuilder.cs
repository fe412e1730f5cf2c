/*
 * Supplies the menu entry for the add-to-tracepoint command. The entry's header names the
 * expression under the caret, and hovering the entry highlights that expression. Whether the entry
 * can run is decided by the injected command passed to the base builder.
 */
using System;
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using DebuggerShared.ContextActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddToCurrentlyEditedTracepointQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// Creates the hover behaviour that highlights the expression under the caret.
        /// </summary>
        private readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;

        [ImportingConstructor]
        public AddToCurrentlyEditedTracepointQuickActionMenuItemBuilder(AddToCurrentlyEditedTracepointQuickActionCommand command,
            SingleSpanHighlightCodeBehaviorFactory behaviorFactory) : base(command)
        {
            try
            {
                _behaviorFactory = behaviorFactory;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            // Shows the expression text in the header, so the user sees exactly what will be
            // appended, for example "Add order.Id to Tracepoint".
            return MenuItemBuilder.MakeHeader("_Add {0} to Tracepoint", false, context.ExpressionText);
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            // Highlights the same expression that ExecuteImpl writes into the tracepoint.
            return _behaviorFactory.Create(context.ExpressionUnderCaret);
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            // This priority is also used by the create-tracepoint builder whenever it can suggest
            // a message, so the two entries sit at the same rank.
            return MenuItemPriority.AddToTracepointQuickAction;
        }
    }
}
