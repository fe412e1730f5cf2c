/*
 * Runs a foreach loop forward to a chosen iteration without stopping on the user's own
 * breakpoints. SkipToIteration switches off every enabled breakpoint and records its name. It then
 * adds a thread-conditioned hit-count breakpoint at the start of the loop body, plus breakpoints
 * on the loop's exit paths, and resumes the debugger. The next break-state change, or entering
 * design mode, ends the operation: the recorded breakpoints are re-enabled and all temporary ones
 * deleted. The in-progress flag links these steps, so a break while no skip runs leaves
 * breakpoints alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.UI;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;
using EnvDTE;
using EnvDTE90a;

namespace DebuggerShared.Visualizer.ForEach
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public partial class SkipToIterationController 
    {
        private readonly DebugController _debugController;
        private readonly Debugger4 _debugger;
        /// <summary>
        /// Names of the breakpoints this controller switched off, used to re-enable exactly those
        /// afterwards.
        /// </summary>
        private readonly List<string> _disabledUserBreakpoints;
        /// <summary>
        /// Identifiers of every temporary breakpoint for the current skip; emptied once they are
        /// deleted.
        /// </summary>
        private readonly List<BreakpointIdentifier> _skipBreakpoints;
        private bool _skipOperationInProgress;
        private readonly BreakpointsManager _breakpointsManager;
        private readonly BreakpointsService _breakpointsService;

        [ImportingConstructor]
        public SkipToIterationController(DebugController debugController, BreakpointsManager breakpointsManager, BreakpointsService breakpointsService)
        {
            try
            {
                _debugController = debugController;
                _debugger = VisualStudioServices.DteDebugger;
                _disabledUserBreakpoints = new List<string>();
                _skipBreakpoints = new List<BreakpointIdentifier>();
                // Subscribing here means any break during a skip, at the target iteration or at an
                // exit path, ends the operation.
                _debugController.BreakStateChanged += OnBreakStateChanged;
                _breakpointsManager = breakpointsManager;
                _breakpointsService = breakpointsService;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void OnBreakStateChanged(object sender, DebuggerBreakStateData e)
        {
            OnBreakStateChanged(e);
        }

        public void OnBreakStateChanged(DebuggerBreakStateData breakState)
        {
            if (!_skipOperationInProgress)
            {
                return;
            }

            EndSkipOperation();
        }

        public void OnBeforeEnterDesignMode()
        {
            EndSkipOperation();
        }

        public void SkipToIteration(ForeachStatementData fe, int iterationToSkipTo)
        {
            // The flag is raised before the checks, so if either throws, the next break or
            // design-mode entry still runs the cleanup, which then finds nothing recorded to
            // restore or delete.
            _skipOperationInProgress = true;
            var breakState = _debugController.BreakStateData;
            // Example: at iteration 3, a target of 3 or less is rejected, since running forward
            // can only reach later items.
            if (fe.CurrentIteration >= iterationToSkipTo)
            {
                throw new InvalidOperationException("Cannot skip to an item that was already iterated.");
            }
            if (!CanSkipToIteration(fe, iterationToSkipTo))
            {
                throw new NotSupportedException(
                    $"Skip to item is not possible if there's a 'goto' or 'yield return' statement inside the foreach loop.");
            }
            // User breakpoints are switched off before the temporary ones are added; in the
            // reverse order, the new breakpoints would be disabled along with them.
            DisableUserBreakpoints();
            CreateSkipToIterationBreakpoints(fe, breakState, iterationToSkipTo);
            _debugger.Go(false);
        }

        /// <summary>
        /// Yields, for each enclosing try statement from the innermost outward, its catch clauses
        /// followed by its finally block, if any, so their starts also get stop breakpoints.
        /// </summary>
        private static IEnumerable<SyntaxNode> GetSurroundingCatchFinallyBlocks(ForEachStatementSyntax foreachStatement)
        {
            foreach (var tryStatement in foreachStatement.Ancestors().OfType<TryStatementSyntax>())
            {

                foreach( var catchClause in tryStatement.Catches )
                {
                    yield return catchClause;
                }

                if (tryStatement.Finally != null)
                {
                    yield return tryStatement.Finally.Block;
                }
            }
        }

		/// <summary>
		/// A return anywhere inside the loop counts. A break counts only when its nearest enclosing
		/// foreach, switch, for, while or do statement is this loop, so a break out of a nested switch or
		/// loop does not.
		/// </summary>
		private static bool IsBreakOrReturn(SyntaxNode node, ForEachStatementSyntax foreachStatement)
		{
			if (node is ReturnStatementSyntax
			)
			{
				return true;
			}
			if (node is BreakStatementSyntax
			)
			{
				if (node.Ancestors(true)
					.FirstOrDefault(
						p =>
							p is ForEachStatementSyntax ||
							p is SwitchStatementSyntax ||
							p is ForStatementSyntax ||
							p is WhileStatementSyntax ||
							p is DoStatementSyntax) == foreachStatement)
				{
					return true;
				}
			}
			return false;
		}


		private void CreateSkipToIterationBreakpoints(ForeachStatementData fe, DebuggerBreakStateData state,
			int iterationToSkipTo)
		{
			// The hit count is relative to the current position: at iteration 2 with target 5, the
			// body-start breakpoint must be hit 3 times.
			int numberOfIterationsToSkip = iterationToSkipTo - fe.CurrentIteration;
			
			DebuggerBreakParseData newBreakpointInfo = _debugController.GetUpdatedParseData();
            if (newBreakpointInfo == null)
            {
                throw new ApplicationException("Cannot skip to iteration, parseData is null");
            }
			// When stopped on the loop variable's type, one extra hit is added, so 2 to 5 becomes
			// 4.
			if (fe.ForeachStatement.Type.SpanStart == newBreakpointInfo.DebuggerPostion)
			{
				numberOfIterationsToSkip++;
			}

			// The same extra hit applies when stopped on the in keyword, but only when the
			// collection is an array.
			if (fe.ForeachStatement.InKeyword.SpanStart == newBreakpointInfo.DebuggerPostion && fe.IsArray)
			{
				numberOfIterationsToSkip++;
			}

			// The target breakpoint sits at the start of the loop body and fires only when its hit
			// count equals the computed number.
			var loc = fe.ForeachStatement.Statement.GetStartLocation();
			var breakpointLocation = new FileBreakpointLocation(state.CodeFileName, loc.Line, loc.Column);
			var skipToIterationBreakpointAdditionalData = new SkipToIterationBreakpointAdditionalData();

			skipToIterationBreakpointAdditionalData.BreakpointKind = BreakpointInfoKind.Skip;
            // The condition string ties every temporary breakpoint to the Win32 thread id of the
            // thread that is stopped now.
            string conditionalExpression = "ThreadId = " + state.Win32ThreadId;
			var bp = _breakpointsManager.AddOrUpdateBreakpoint(Guid.NewGuid(), breakpointLocation,
				skipToIterationBreakpointAdditionalData, null, conditionalExpression, numberOfIterationsToSkip,
				dbgHitCountType.dbgHitCountTypeEqual);

			_skipBreakpoints.Add(bp.Identifier);

            // Returns, breaks leaving this loop and enclosing catch and finally blocks get breakpoints
            // with no hit count, so the run stops there if the loop is left before the target
            // iteration.
            var returnAndBreakNodes =
                fe.ForeachStatement.DescendantNodesAndSelf()
                    .Where(n => IsBreakOrReturn(n, fe.ForeachStatement));
            var catchFinallyBlocks = GetSurroundingCatchFinallyBlocks(fe.ForeachStatement);

			foreach (var returnAndBreakNode in returnAndBreakNodes.Concat(catchFinallyBlocks))
			{
				var returnBreakpointLocation = new FileBreakpointLocation(state.CodeFileName,
					returnAndBreakNode.GetStartLocation().Line, returnAndBreakNode.GetStartLocation().Column);
				var returnBreakpointAdditionalData = new SkipToIterationBreakpointAdditionalData()
				{
					BreakpointKind = BreakpointInfoKind.AbortSkip
				};
				var returnBp = _breakpointsManager.AddOrUpdateBreakpoint(Guid.NewGuid(), returnBreakpointLocation,
					returnBreakpointAdditionalData, null, conditionalExpression, 0, dbgHitCountType.dbgHitCountTypeNone);

				_skipBreakpoints.Add(returnBp.Identifier);
			}
		}

        private void DeleteSkipToIterationBreakpoints()
        {
            // Deletion goes through the injected service; if the service is absent, the
            // identifiers are only dropped.
            if (_breakpointsService != null)
            {
                _skipBreakpoints.ForEach(_breakpointsService.DeleteBreakpoint);
            }
            _skipBreakpoints.Clear();
        }

        private void DisableUserBreakpoints()
        {
            _disabledUserBreakpoints.Clear();
            // Only breakpoints enabled right now are switched off and recorded, so ones the user
            // had already disabled stay disabled after the restore.
            foreach (var breakpoint in _debugger.Breakpoints.Cast<Breakpoint>().Where(bp => bp.Enabled))
            {
                breakpoint.Enabled = false;
                _disabledUserBreakpoints.Add(breakpoint.Name);
            }
        }

        private void EndSkipOperation()
        {
            // Without a skip in progress, nothing is restored or deleted and only the flag is
            // reset.
            if (_skipOperationInProgress)
            {
                RestoreUserBreakpoints();
                DeleteSkipToIterationBreakpoints();
            }          
            _skipOperationInProgress = false;
        }

        private void OnThreadKilled()
        {
            EndSkipOperation();
        }

        private void RestoreUserBreakpoints()
        {
            // Matching is by name, so every breakpoint whose name was recorded is switched back
            // on.
            foreach (var breakpoint in _debugger.Breakpoints
                                               .Cast<Breakpoint>()
                                               .ToList()
                                               .Where(bp => bp.Name.In(_disabledUserBreakpoints)))
            {
                breakpoint.Enabled = true;
            }
            _disabledUserBreakpoints.Clear();
        }

    }
}
