/*
 * Provides the menu entry for creating a tracepoint at the caret. Its header, highlight and
 * priority change with whether a text selection exists and whether
 * CreateTracepointHereQuickActionCommand can suggest a message for the expression under the caret.
 * These branches mirror the message that the command's ExecuteImpl writes, so the header describes
 * what will be traced.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateTracepointHereQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// Creates the hover highlight for the expression under the caret when that expression is
        /// what will be traced.
        /// </summary>
        private readonly SingleSpanHighlightCodeBehaviorFactory _singleSpanHighlightBehaviorFactory;

        [ImportingConstructor]
        public CreateTracepointHereQuickActionMenuItemBuilder(CreateTracepointHereQuickActionCommand command, SingleSpanHighlightCodeBehaviorFactory singleSpanHighlightBehaviorFactory) : base(command)
        {
            try
            {
                _singleSpanHighlightBehaviorFactory = singleSpanHighlightBehaviorFactory;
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
            // The three branches follow the command: the selection is used first, then a plain
            // "create" header when no message can be suggested, and otherwise the expression under
            // the caret.
            if (context.HasTextSelection)
            {
                return MenuItemBuilder.MakeHeader("_Trace value of {0}", false, context.TextSelection);
            }
            if (!CreateTracepointHereQuickActionCommand.CanSuggestInitialMessage(context))
            {
                return MenuItemBuilder.MakeHeader("Create _Tracepoint here");
            }
            return MenuItemBuilder.MakeHeader("_Trace value of {0}", false, context.ExpressionText);
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            // Nothing is highlighted when a selection is traced or when no expression will go into
            // the message.
            if (context.HasTextSelection || !CreateTracepointHereQuickActionCommand.CanSuggestInitialMessage(context))
            {
                return null;
            }
            return _singleSpanHighlightBehaviorFactory.Create(context.ExpressionUnderCaret);
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            // With a suggested message the entry ranks like the add-to-tracepoint quick action.
            // Without one it takes the rank for a bare tracepoint.
            return CreateTracepointHereQuickActionCommand.CanSuggestInitialMessage(context) ? MenuItemPriority.AddToTracepointQuickAction : MenuItemPriority.AddTracepointToEditorQuickAction;
        }
    }
}
