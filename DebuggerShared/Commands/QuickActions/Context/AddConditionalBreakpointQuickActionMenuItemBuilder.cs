/*
 * Builds a nested quick-action menu entry that offers ready-made breakpoint conditions for the
 * expression under the caret. The entry shows only when that expression can be evaluated while
 * debugging and is not a literal. Its children come from a list of condition snippets picked by
 * the type of the symbol under the caret. Each snippet is handed to the shared
 * conditional-breakpoint command builder, so this class only chooses conditions and the highlight
 * behaviour. It does not create breakpoints itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Breakpoint;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddConditionalBreakpointQuickActionMenuItemBuilder : NestedMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// Builds each child item; all children share this one builder and differ only in their
        /// Condition.
        /// </summary>
        private readonly AddConditionalBreakpointCommandMenuItemBuilder _addConditionalBreakpoint;
        /// <summary>
        /// Creates the behaviour that highlights the expression under the caret while the item is
        /// hovered.
        /// </summary>
        private readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;
        private DebugController _debugController;

        [ImportingConstructor]
        public AddConditionalBreakpointQuickActionMenuItemBuilder(AddConditionalBreakpointCommandMenuItemBuilder addConditionalBreakpoint,
            SingleSpanHighlightCodeBehaviorFactory behaviorFactory, DebugController debugController)
        {
            try
            {
                _addConditionalBreakpoint = addConditionalBreakpoint;
                _behaviorFactory = behaviorFactory;
                _debugController = debugController;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActionsAddBreakpointCondition";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MenuItemBuilder.MakeHeader("Add conditional _Breakpoint");
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            // Highlights the same expression that the offered conditions are about.
            return _behaviorFactory.Create(context.ExpressionUnderCaret);
        }

        protected override bool IsVisible(CaretContextData context)
        {
            // The conditions are combined with && and short-circuit, so the base check runs only
            // after all the caret checks pass. Literals are excluded because a condition on a
            // constant would be fixed.
            return context.CanEvaluateExpressionUnderCaret() &&
                   context.CaretInDebuggedContext &&
                   !(context.ExpressionUnderCaret is LiteralExpressionSyntax) &&
                   context.IsCaretAndNextStatementAVariableDeclaration() &&
                   base.IsVisible(context);
        }

        protected override IEnumerable<MenuItemViewModel> GetChildren(CaretContextData context)
        {
            // Produces one child per snippet. If GetPredicates returns an empty list, the nested
            // menu has no children.
            return GetPredicates(context)
                .Select(p => _addConditionalBreakpoint.Build(new AddConditionalBreakpointContextData(context.SolvaVexContext) { Symbol = context.SymbolUnderCaret, ExpressionText = context.ExpressionText, Condition = p }));
        }

        [NotNull]
        private IEnumerable<string> GetPredicates(CaretContextData context)
        {
            // Without an expression, symbol and type there is nothing to attach a condition to, so
            // the result is empty rather than null, which keeps the [NotNull] promise.
            if (context.ExpressionUnderCaret == null || context.SymbolUnderCaret == null || context.SymbolTypeUnderCaret == null)
            {
                return Enumerable.Empty<string>();
            }

            // The checks run in order and the first match wins. For example, a Lazy-typed symbol
            // gets only ".IsValueCreated", even if a later check would also match it.
            if (context.SymbolTypeUnderCaret.IsLazyType())
            {
                return new[] { ".IsValueCreated" };
            }

            if (context.SymbolTypeUnderCaret.IsGenericIEnumerable())
            {
                // A generic sequence gets two children, one testing for any element and one
                // testing for a count of zero.
                return new[] { ".Any()", ".Count() == 0" };
            }

            if (context.SymbolTypeUnderCaret.IsNullableType())
            {
                return new[] { ".HasValue" };
            }

            if (context.SymbolTypeUnderCaret.SpecialType == SpecialType.System_Boolean)
            {
                // A bool gets exactly two children, one comparing to true and one to false.
                return new[] { " == true", " == false" };
            }

            if (context.SymbolTypeUnderCaret.IsNumeric())
            {
                // A numeric type gets three children: equal to zero, positive and negative.
                return new[] { " == 0", " > 0", " < 0" };
            }

            if (context.SymbolTypeUnderCaret.IsReferenceType)
            {
                // This comes after the specific checks, so any reference type not matched above
                // gets the null and not-null pair.
                return new[] { " == null", " != null" };
            }

            // Value types that match none of the checks, such as a plain struct, get no
            // conditions.
            return Enumerable.Empty<string>();
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            return MenuItemPriority.BreakpointConditionTemplate;
        }
    }
}
