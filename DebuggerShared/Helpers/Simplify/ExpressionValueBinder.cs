/*
 * Collects the values shown for the syntax nodes of one statement into a
 * StatementVisualizationResult, recording each value under the node the optional IPreFevvRewriter
 * maps it back to, or under the node itself. Each Bind call replaces any earlier entry for that
 * node. It then throws ExceptionDuringStatementEvaluationException when the value represents a
 * thrown exception, which unwinds the caller's evaluation while the value stays recorded. Variable
 * values from before and after execution are only read, the first by matching expression text and
 * the second by node. Out-argument values are also kept by source Location so they can be fetched
 * later through TryGetOutVarValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.Simplify;
using DebuggerShared.Hud.Implementation.Precognition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Helpers.Simplify
{
    class ExpressionValueBinder
    {
        private readonly ICollection<ExpressionWithValue> _preExecutionVariableValues;
        private readonly ICollection<ExpressionWithValue> _postExecutionVariableValues;
        private readonly StatementVisualizationResult _result;
        /// <summary>
        /// Filled only by BindOutArgument with a non-null location; Dictionary.Add throws if the
        /// same location is bound twice.
        /// </summary>
        private readonly Dictionary<Location, IDataValue> _outVariablesValues;
        private readonly IPreFevvRewriter _preFevvRewriter;

        public ExpressionValueBinder(SyntaxNode targetExpression, ICollection<ExpressionWithValue> preExecutionVariableValues, 
            ICollection<ExpressionWithValue> postExecutionVariableValues, IPreFevvRewriter preFevvRewriter = null)
        {
            _preExecutionVariableValues = preExecutionVariableValues;
            _postExecutionVariableValues = postExecutionVariableValues;
            _result = new StatementVisualizationResult(targetExpression);
            _preFevvRewriter = preFevvRewriter;
            _outVariablesValues = new Dictionary<Location, IDataValue>();
        }

        public StatementVisualizationResult Result => _result;

        /// <summary>
        /// A null or MissingDataValue is ignored and leaves any earlier binding in place. Removing
        /// before adding keeps at most one entry per original node.
        /// </summary>
        public void Bind(SyntaxNode node, IDataValue value)
        {
            if (value == null || value is MissingDataValue)
            {
                return;
            }

            var originalNode = GetOriginalNode(node);
            _result.ExpressionValues.RemoveWhere(ev => ev.Expression == originalNode);
            _result.ExpressionValues.Add(new ExpressionWithValue(originalNode, value));

            // The check comes after the value is stored, so the thrown-exception value is still in
            // the result when the exception propagates.
            if (value.RepresentsThrownException)
            {
                throw new ExceptionDuringStatementEvaluationException();
            }
        }

        /// <summary>
        /// Bind runs first, so a thrown-exception value leaves the location unrecorded. A null or
        /// missing value is skipped by Bind but still stored under the location.
        /// </summary>
        public void BindOutArgument(SyntaxNode node, IDataValue value, Location location)
        {
            Bind(node, value);
            if (location != null)
            {
                _outVariablesValues.Add(location, value);
            }
        }

        /// <summary>
        /// Ref variant: both values are required and are stored together as one
        /// RefExpressionWithValue, and only the new value is tested for a thrown exception.
        /// </summary>
        public void Bind(SyntaxNode node, IDataValue oldValue, IDataValue newValue)
        {
            if (oldValue == null || newValue == null)
            {
                return;
            }

            var originalNode = GetOriginalNode(node);
            _result.ExpressionValues.RemoveWhere(ev => ev.Expression == originalNode);
            _result.ExpressionValues.Add(new RefExpressionWithValue(originalNode, oldValue, newValue));

            if (newValue.RepresentsThrownException)
            {
                throw new ExceptionDuringStatementEvaluationException();
            }
        }

        public void RemoveBoundNode(SyntaxNode node)
        {
            if (node == null) return;
            var originalNode = GetOriginalNode(node);
            _result.ExpressionValues.RemoveWhere(ev => ev.Expression == originalNode);
        }

        public IDataValue GetPreExecutionValue(string variable)
        {
            return GetVariableValue(variable, _preExecutionVariableValues);
        }

        /// <summary>
        /// Unlike the binding methods, this does not map the node through the rewriter, so the
        /// caller must pass the same node instance that the post-execution collection holds;
        /// returns null when there is no match.
        /// </summary>
        public IDataValue GetPostExecutionValue(SyntaxNode node)
        {
            var value = _postExecutionVariableValues.FirstOrDefault(v => v.Expression == node);
            if (value != null)
            {
                return value.Value;
            }
            return null;
        }

        /// <summary>
        /// Matches on the expression's source text, so for "x" the first entry whose expression
        /// prints as x wins; returns null when none matches.
        /// </summary>
        private IDataValue GetVariableValue(string expression, ICollection<ExpressionWithValue> preExecutionVariableValues)
        {
            var value = preExecutionVariableValues.FirstOrDefault(v => v.Expression.ToString() == expression);
            if (value != null)
            {
                return value.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unbound node, a BlankDataValue or a SideEffectCausingValue not yet
        /// evaluated, so callers treat all three as unknown.
        /// </summary>
        public IDataValue GetBoundValue(SyntaxNode node)
        {
            if (node == null) return null;
            var originalNode = GetOriginalNode(node);
            var expressionWithValue = _result.ExpressionValues.FirstOrDefault(ev => ev.Expression == originalNode);
            if (expressionWithValue == null || expressionWithValue.Value is BlankDataValue)
            {
                return null;
            }
            var sideEffectCausingValue = expressionWithValue.Value as SideEffectCausingValue;
            if (sideEffectCausingValue != null && !sideEffectCausingValue.IsEvaluated)
            {
                return null;
            }
            return expressionWithValue.Value;
        }

        /// <summary>
        /// Each call overwrites the previous reason, so only the last message is kept.
        /// </summary>
        public void MarkFailure(string message)
        {
            _result.Succeeded = false;
            _result.FailureReason = $"An error occurred while evaluating the expression: {message}";
        }

        public void MarkUnevaluated(ExpressionSyntax unevaluated)
        {
            var originalNode = GetOriginalNode(unevaluated);
            _result.UnevaluatedNodes.Add(originalNode);
        }

        /// <summary>
        /// Falls back to the node itself when there is no rewriter or the rewriter returns null.
        /// </summary>
        private SyntaxNode GetOriginalNode(SyntaxNode node) => _preFevvRewriter?.GetOriginalNode(node) ?? node;

        /// <summary>
        /// Unlike GetBoundValue, this yields every stored value, including blank and unevaluated
        /// ones.
        /// </summary>
        public IEnumerable<IDataValue> GetBoundValues()
        {
            return Result.ExpressionValues.Select(ev => ev.Value);
        }

        /// <summary>
        /// Drops bindings for nodes the rewriter marked as generated and ignored; does nothing when
        /// there is no rewriter or it reports no such nodes.
        /// </summary>
        public void RemoveSyntaxRewritingGeneratedNodes()
        {
            var nodes = _preFevvRewriter?.IgnoredSyntaxRewritingGeneratedNodes;
            if (nodes == null) return;
            foreach (var node in nodes)
            {
                RemoveBoundNode(node);
            }
        }

        public bool TryGetOutVarValue(Location location, out IDataValue value)
        {
            return _outVariablesValues.TryGetValue(location, out value);
        }
    }

    class ExceptionDuringStatementEvaluationException : Exception
    {
        public ExceptionDuringStatementEvaluationException() : base("An exception will be thrown during this statement.")
        {
        }
    }
}
