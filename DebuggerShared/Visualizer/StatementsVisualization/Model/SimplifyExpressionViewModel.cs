/*
 * Provides the inline value box for one sub-expression inside a simplified statement. It forwards
 * navigation and placement to the owning CompleteExpressionViewModel. Hovering moves that
 * statement to this expression, but not when the statement is hidden in glance mode. Width growth
 * is turned off for hidden statements whose expression starts a line. The wand is hidden in
 * minimalist style.
 */
using System.Collections.Generic;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer;

using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Extensions;
using Microsoft.CodeAnalysis;


namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    class SimplifyExpressionViewModel : ExpressionViewModel, IInterlineViewModel
    {
        public SimplifyExpressionViewModel(IEnumerable<IStarsChangedObserver> starsChangedObservers, CompleteExpressionViewModel completeExpressionViewModel, bool canShowWand) : base(starsChangedObservers,canShowWand)
        {
            StatementViewModel = completeExpressionViewModel;
        }

        public override bool ShouldExpandWidthBasedOnItemsBelowIt => true;

        /// <summary>
        /// A hidden statement whose expression starts at the beginning of its line never widens
        /// this box. Every other case falls back to the base rule about meaningful information.
        /// </summary>
        public override bool ShouldExpandWidthIfNeccesary()
        {
            if (!StatementViewModel.IsShown && ExpressionWithValue.Expression.IsAtBeginningOfLine())
            {
                return false;
            }
            return base.ShouldExpandWidthIfNeccesary();
        }


        public override ExpressionViewModelType ViewModelType => ExpressionViewModelType.SimplifyExpression;
        public CompleteExpressionViewModel StatementViewModel { get; set; }

        /// <summary>
        /// When the statement is in glance mode but not shown, hovering does nothing. Otherwise the
        /// owning statement navigates to this box's syntax node.
        /// </summary>
        protected override void HighlightOnMouseEnter()
        {
            if (StatementViewModel.IsInGlanceMode && !StatementViewModel.IsShown)
            {
                return;
            }

            StatementViewModel.NavigateToExpression(ExpressionWithValue.Expression);
        }

        public override bool ShouldShowWand => !UseMinimalistStyle && base.ShouldShowWand;

        /// <summary>
        /// Uses the owning statement's placement, so every box in one statement sits on the same
        /// side of the line.
        /// </summary>
        public override bool ShouldBeAboveLine => StatementViewModel.ShouldBeAboveLine;
        protected override SolvaVexContext GetContext()
        {
            return SolvaVexContext.Simplify;
        }

        protected override string GetDisplayText(ExpressionWithValue ev)
        {
            return ev.DisplayText();
        }

        /// <summary>
        /// Uses the syntax node's ToString, which includes the node's text as written in the
        /// source.
        /// </summary>
        protected override string GetExpressionText(ExpressionWithValue ev)
        {
            return ev.Expression.ToString();
        }

        public override bool IsVisible => true;
    }
}
