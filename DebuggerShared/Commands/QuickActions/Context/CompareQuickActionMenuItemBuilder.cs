/*
 * Builds the "Compare with" nested quick action for the expression under the caret. The entry is
 * offered only while no comparison left side is selected and the tracepoint editor is closed. Its
 * children come from the comparison menu factory. The factory is given a context that carries the
 * expression text, its symbol type and a delegate that evaluates the expression on demand.
 * Hovering the entry highlights the expression.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.UI;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CompareQuickActionMenuItemBuilder : NestedMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// Produces the child items, which are the candidates to compare against.
        /// </summary>
        private readonly ComparisonMenuFactory _comparisonMenuFactory;
        /// <summary>
        /// Read only for IsEditorOpen, which hides the entry while a tracepoint is being edited.
        /// </summary>
        private readonly TracepointEditorWindowController _tpWindowController;
        private readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;
        /// <summary>
        /// Its LeftSide being non-null means a comparison is already in progress, and the entry
        /// then hides.
        /// </summary>
        private readonly ComparisonOrchestrator _comparisonOrchestrator;

        [ImportingConstructor]
        public CompareQuickActionMenuItemBuilder(ComparisonMenuFactory comparisonMenuFactory,
            TracepointEditorWindowController tpWindowController, SingleSpanHighlightCodeBehaviorFactory behaviorFactory,
            ComparisonOrchestrator comparisonOrchestrator)
        {
            try
            {
                _behaviorFactory = behaviorFactory;
                _comparisonOrchestrator = comparisonOrchestrator;
                _comparisonMenuFactory = comparisonMenuFactory;
                _tpWindowController = tpWindowController;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActions_CompareWithLeftSide";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MenuItemBuilder.MakeHeader("_Compare with");
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            return _behaviorFactory.Create(context.ExpressionUnderCaret);
        }

        protected override bool IsVisible(CaretContextData context)
        {
            // Every condition must hold. An already selected left side or an open tracepoint
            // editor hides the entry, and literals are excluded as in the other caret quick
            // actions.
            return context.CanEvaluateExpressionUnderCaret() &&
                   _comparisonOrchestrator.LeftSide == null &&
                   context.CaretInDebuggedContext &&
                   !(context.ExpressionUnderCaret is LiteralExpressionSyntax) &&
                   context.IsCaretAndNextStatementAVariableDeclaration() &&
                   !_tpWindowController.IsEditorOpen && base.IsVisible(context);
        }

        protected override IEnumerable<MenuItemViewModel> GetChildren(CaretContextData context)
        {
            // Builds the context first and passes it to the factory. IsVisible already requires an
            // evaluable expression, so the null branch below is not reached through a visible
            // entry.
            return _comparisonMenuFactory.GetMenuItems(GetCompareContextData(context));
        }

        private CompareContextData GetCompareContextData(CaretContextData context)
        {
            // Returns null instead of a context whose value delegate would evaluate an expression
            // that cannot be evaluated.
            if (!context.CanEvaluateExpressionUnderCaret())
            {
                return null;
            }
            // The expression text itself is listed in Exceptions. GetValue is a lambda, so nothing
            // is evaluated until the factory calls it, and each call builds a new evaluator.
            return new CompareContextData(context.SolvaVexContext)
            {
                ExpressionText = context.ExpressionText,
                Exceptions = new[] {context.ExpressionText},
                GetValue = () => new VsSDKExpressionEvaluator().EvaluateExpression(context.ExpressionText, true, 10000u, false, false),
                SymbolType = context.SymbolTypeUnderCaret
            };
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            return MenuItemPriority.HoverableBasicOperatorAppliedOnCaret;
        }
    }
}
