using System.Collections.Generic;
using System.Linq;
using System.Text;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Rewrites a chain of LINQ to Objects calls into one expression the debuggee evaluates to count what each
    /// operation produced: after the source and after each operator a pass-through Select counts the items and
    /// marks the next operation as the one at work (a terminal operator also when its source ends), so an exception is
    /// put on the operation that was running.
    /// The expression gives the text that <see cref="FlowTracer.ParseIndexes"/> reads. It uses the framework and the user's own operators only,
    /// so it runs before the probe is loaded.
    /// </summary>
    public class FlowTracerSyntaxRewriter : CSharpSyntaxRewriter
    {
        const string Counts = "__SolvaVexCounts";
        const string Operation = "__SolvaVexOperation";
        const string Error = "__SolvaVexException";
        const string Result = "__SolvaVexResult";

        readonly InvocationExpressionSyntax _invocation;
        readonly SemanticModel _semanticModel;
        readonly bool _traceOriginalItems;

        /// <param name="traceOriginalItems">Also report the source items themselves (their text) with the source operation.</param>
        public FlowTracerSyntaxRewriter(InvocationExpressionSyntax invocation, SemanticModel semanticModel, bool traceOriginalItems)
        {
            _invocation = invocation;
            _semanticModel = semanticModel;
            _traceOriginalItems = traceOriginalItems;
        }

        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            if (node != _invocation)
            {
                return base.VisitInvocationExpression(node);
            }

            var calls = node.GetEnumerableOperatorChain(_semanticModel, out var source);
            var operationsCount = calls.Count + 1;
            // The operation whose count stands for an operation that is not counted (one followed by ThenBy keeps its order).
            var countedAs = Enumerable.Range(0, operationsCount).ToArray();
            // A non-generic source (an ArrayList) is read as objects, so the counting Select can take it.
            var chain = new StringBuilder(_semanticModel.GetTypeInfo(source).Type.IsOrImplementGenericIEnumerable() ? source.WithoutTrivia().ToString() : $"global::System.Linq.Enumerable.Cast<object>({source.WithoutTrivia()})");

            for (var operationIndex = 0; operationIndex < operationsCount; operationIndex++)
            {
                if (operationIndex > 0)
                {
                    var call = calls[operationIndex - 1];
                    var name = ((MemberAccessExpressionSyntax)call.Expression).Name.WithoutTrivia();
                    var arguments = string.Concat(call.ArgumentList.Arguments.Select(a => ", " + a.WithoutTrivia()));
                    var type = ((IMethodSymbol)_semanticModel.GetSymbolInfo(call).Symbol).ContainingType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                    chain.Insert(0, $"{type}.{name}(").Append(arguments).Append(")");
                }

                var next = operationIndex < calls.Count ? ((MemberAccessExpressionSyntax)calls[operationIndex].Expression).Name.Identifier.ValueText : null;
                if (next == "ThenBy" || next == "ThenByDescending")
                {
                    countedAs[operationIndex] = operationIndex + 1;
                    continue;
                }

                if (operationIndex == 0 || ReturnsSequence(calls[operationIndex - 1]))
                {
                    chain.Insert(0, "global::System.Linq.Enumerable.Select(")
                         .Append($", __item => {{ {Counts}[{operationIndex}]++; {Operation} = {operationIndex + 1}; return __item; }})");
                    if (next != null && !ReturnsSequence(calls[operationIndex]))
                    {
                        // The terminal operator is also at work once its source ends (First on an empty sequence throws then).
                        chain.Insert(0, "global::System.Linq.Enumerable.SelectMany(new[] { ")
                             .Append($" }}, __items => global::System.Linq.Enumerable.Concat(__items, global::System.Linq.Enumerable.SelectMany(new[] {{ 0 }}, __end => {{ {Operation} = {operationIndex + 1}; return global::System.Linq.Enumerable.Take(__items, 0); }})))");
                    }
                }
            }

            for (var i = operationsCount - 2; i >= 0; i--)
            {
                countedAs[i] = countedAs[countedAs[i]];
            }

            var last = operationsCount - 1;
            var returnsVoid = calls.Count > 0 && ((IMethodSymbol)_semanticModel.GetSymbolInfo(calls[last - 1]).Symbol).ReturnsVoid;
            var run = calls.Count == 0 || ReturnsSequence(calls[last - 1])
                ? $"var {Result} = {chain}; foreach (var __item in {Result}) {{ }}"
                : returnsVoid ? $"{chain};" : $"var {Result} = {chain}; {Counts}[{last}] = 1;";
            var originalItems = _traceOriginalItems
                ? $" + \"|\" + global::System.String.Join(\"|\", global::System.Linq.Enumerable.Select(global::System.Linq.Enumerable.Cast<object>({source.WithoutTrivia()}), __item => global::System.Convert.ToBase64String(global::System.Text.Encoding.UTF8.GetBytes(\"\" + __item))))"
                : string.Empty;
            var report = string.Join(" + \";\" + ", Enumerable.Range(0, operationsCount).Select(i =>
                $"\"{i}|\" + {Counts}[{countedAs[i]}] + \"|\" + ({Operation} == {i} && {Error} != null ? {Error} : \"0|||\")" + (i == 0 ? originalItems : string.Empty)));

            var expression = $@"new global::System.Func<string>(() =>
{{
    var {Counts} = new int[{operationsCount}];
    var {Operation} = 0;
    string {Error} = null;
    try
    {{
        {run}
    }}
    catch (global::System.Exception __exception)
    {{
        if ({Operation} > {last}) {Operation} = {last};
        {Error} = ""1|"" + __exception.GetType().FullName + ""|"" + __exception.GetType().FullName + ""|"" + global::System.Convert.ToBase64String(global::System.Text.Encoding.UTF8.GetBytes(__exception.Message));
    }}
    return {report};
}})()";

            return SyntaxFactory.ParseExpression(expression);
        }

        bool ReturnsSequence(InvocationExpressionSyntax call)
        {
            var returnType = (_semanticModel.GetSymbolInfo(call).Symbol as IMethodSymbol)?.ReturnType;
            return returnType == null || returnType.SpecialType != SpecialType.System_String &&
                   (returnType.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_IEnumerable_T ||
                    returnType.AllInterfaces.Any(i => i.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_IEnumerable_T));
        }
    }
}
