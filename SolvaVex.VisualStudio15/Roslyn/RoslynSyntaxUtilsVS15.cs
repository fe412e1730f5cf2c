/*
 * Extends the shared Roslyn syntax helpers with handling for C# 7 constructs: out-variable
 * declarations, local functions, when clauses, declaration designations and pattern switch labels.
 * Its main job is to build a prediction expression the debugger can evaluate when invocations
 * declare out variables inline. GetPredictExpressionToEvaluate resets two name counters,
 * GetExpressionsString rewrites each invocation and collects generated out-variable declarations,
 * GetReturnItem chooses what the generated delegate returns, and the parts are joined into one
 * immediately invoked Func. The remaining overrides defer to the base class except for the C# 7
 * syntax they recognize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;

namespace SolvaVex.VisualStudio15.Roslyn
{
    class RoslynSyntaxUtilsVS15 : RoslynSyntaxUtilsBase
    {
        /// <summary>
        /// Numbers the generated result variables; reset at the start of each out-variable
        /// prediction.
        /// </summary>
        private int _invocationResultVarCounter = 0;
        /// <summary>
        /// Numbers the generated out-variable names; reset alongside the result counter.
        /// </summary>
        private int _outIdentifiersCounter = 0;
        private const string solvaVexGenerated = "_solvavex_";

        public override string GetPredictExpressionToEvaluate(List<Tuple<SyntaxNode, SemanticModel>> evaluatedInvocations)
        {
            // Without an inline out declaration the base implementation handles the expression
            // unchanged.
            if (!HasOutArgWithDeclarationExpression(evaluatedInvocations))
            {
                return base.GetPredictExpressionToEvaluate(evaluatedInvocations);
            }

            _invocationResultVarCounter = 0;
            _outIdentifiersCounter = 0;

            var getExpressions = GetExpressionsString(evaluatedInvocations);

            var lastExpr = getExpressions.Item1.Last();
            var lastEvaluated = evaluatedInvocations.Last();
            var returnItem = GetReturnItem(lastEvaluated, lastExpr, getExpressions.Item2);

            // A void final value has nothing to return from a Func, so no expression is produced.
            if (returnItem.Item2 == "void")
            {
                return null;
            }

            // Declarations come first because the rewritten calls pass these variables with out.
            var outVarStr = !getExpressions.Item2.Any() ? string.Empty : string.Join(" ",
                    getExpressions.Item2.Select(
                        outVariable => { return $"{outVariable.Item1} {outVariable.Item2};"; }));

            var exprsStr = !getExpressions.Item1.Any()? string.Empty:
                string.Join(" ",
                    getExpressions.Item1.Select(
                        ex => { return ex.Item2 + "; "; }));

            // For Foo(out var x) returning int this yields roughly "new Func<int>(delegate { int
            // x_solvavex_1_;var _solvavex_1 = Foo(out x_solvavex_1_);  return
            // _solvavex_1;}).Invoke(),nse ".
            return $"new Func<{returnItem.Item2}>(delegate {{ " +
                   $"{outVarStr}" +
                   $"{exprsStr} return {returnItem.Item1};}}).Invoke(),nse ";
        }

        bool HasOutArgWithDeclarationExpression(List<Tuple<SyntaxNode, SemanticModel>> evaluatedInvocations)
        {
            // Only direct arguments of invocations in the list are checked, and the argument must
            // be both a declaration expression and marked out.
            return evaluatedInvocations.Select(item => item.Item1).OfType<InvocationExpressionSyntax>().Any(invocation =>
            {
                return invocation.ArgumentList.Arguments.Any(arg =>
                {
                    return arg.Expression is DeclarationExpressionSyntax &&
                           arg.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword);
                });
            });
        }

        Tuple<string, string> GetReturnItem(Tuple<SyntaxNode, SemanticModel> lastEvaluated, Tuple<string, string> lastExpression, List<Tuple<string, string>> outVariables)
        {
            string returnExprStr;
            string returnType;
            // For an invocation the returned text is the name or text recorded for the last
            // rewritten expression.
            if (lastEvaluated.Item1 is InvocationExpressionSyntax)
            {
                returnExprStr = lastExpression.Item1;

                returnType = lastEvaluated.Item2.GetTypeInfo(lastEvaluated.Item1).Type.ToString();
            }
            else if (lastEvaluated.Item1 is DeclarationExpressionSyntax)
            {
                var decExpr = (DeclarationExpressionSyntax)lastEvaluated.Item1;

                var declarationName = ((SingleVariableDesignationSyntax)decExpr.Designation).Identifier.ValueText;
                // The generated name starts with the declared name plus the marker, e.g. x finds
                // x_solvavex_1_; First picks the earliest match and throws when none exists.
                var outExpr = outVariables.First(outVar => outVar.Item2.StartsWith(declarationName + solvaVexGenerated));

                returnExprStr = outExpr.Item2;

                returnType = outExpr.Item1;
            }
            else
            {
                returnExprStr = lastEvaluated.Item1.AugmentToString();

                returnType = lastEvaluated.Item2.GetTypeInfo(lastEvaluated.Item1).Type.ToString();
            }

            return Tuple.Create(returnExprStr, returnType);
        }

        Tuple<List<Tuple<string, string>>,List<Tuple<string, string>>> GetExpressionsString(List<Tuple<SyntaxNode, SemanticModel>> evaluatedInvocations)
        {
            var getExpressions = new List<Tuple<string, string>>();
            var outVariables = new List<Tuple<string, string>>();

            // Only invocations are rewritten; other evaluated nodes just feed GetReturnItem.
            foreach (var evaluated in evaluatedInvocations.Where(item => item.Item1 is InvocationExpressionSyntax))
            {
                // Check existence of 'out' args
                if (!evaluated.Item1.DescendantNodes().OfType<ArgumentSyntax>().Any(arg => arg.Expression is DeclarationExpressionSyntax))
                {
                    getExpressions.Add(Tuple.Create(evaluated.Item1.ToString(), GetEvaluationString(evaluated.Item2, evaluated.Item1)));
                    continue;
                }

                var currInvocation = (InvocationExpressionSyntax)evaluated.Item1;

                var args = new List<string>();

                foreach (var arg in currInvocation.ArgumentList.Arguments)
                {
                    var dec = arg.Expression as DeclarationExpressionSyntax;

                    if (dec != null)
                    {
                        var type = evaluated.Item2.GetSymbolInfo(dec.Type).Symbol.ToString();

                        // ReSharper disable once PossibleNullReferenceException
                        var varDeclarationName = ((SingleVariableDesignationSyntax)dec.Designation).Identifier.ValueText;

                        // The counter is incremented before use, so the first out variable x
                        // becomes x_solvavex_1_.
                        var varName = $"{varDeclarationName}{solvaVexGenerated}{++_outIdentifiersCounter}_";

                        outVariables.Add(Tuple.Create(type, varName));
                        args.Add("out " + varName);
                    }
                    else
                    {
                        args.Add(arg.ToString());
                    }
                }

                // Arguments are joined with a comma and no space; declarations are replaced, other
                // arguments keep their source text.
                string invocation = $"{currInvocation.Expression}({string.Join(",", args)})";

                var invocationSymbol = evaluated.Item2.GetSymbolInfo(evaluated.Item1).Symbol;

                if (!invocationSymbol.IsVoidMethod())
                {
                    // we need to assign it to a variable so we can use it as a replacement
                    invocation = $"var {solvaVexGenerated}{++_invocationResultVarCounter} = {invocation}";
                    // The recorded name, e.g. _solvavex_1, is what GetReturnItem returns when this
                    // is the last invocation.
                    getExpressions.Add(Tuple.Create(solvaVexGenerated + _invocationResultVarCounter, invocation));
                }
                else
                {
                    // Void calls get an empty name because there is no result to refer to.
                    getExpressions.Add(Tuple.Create("", invocation));
                }
            }

            return Tuple.Create(getExpressions, outVariables);
        }

        public override bool IsLocalFunctionSymbol(IMethodSymbol symbol)
        {
            // Treats any method symbol whose container is itself a method as a local function.
            return symbol.ContainingSymbol is IMethodSymbol;
        }

        public override bool IsLocalFunctionNode(SyntaxNode node)
        {
            return node is LocalFunctionStatementSyntax;
        }

        public override bool CanBeVisualized(SyntaxNode node)
        {
            return base.CanBeVisualized(node) || node is WhenClauseSyntax;
        }

        public override SyntaxNode GetNodeToVisualize(SyntaxNode simplifiable, int debuggerPostion)
        {
            // For a when clause the condition is shown instead of the whole clause; other nodes go
            // to the base.
            var whenClause = simplifiable as WhenClauseSyntax;
            if (whenClause == null)
                return base.GetNodeToVisualize(simplifiable, debuggerPostion);
            return whenClause.Condition;
        }

        public override SyntaxNodeOrToken GetDeclarationExpressionIdentifier(SyntaxNode expression)
        {
            // Takes the first single-variable designation, so out var x gives x and var (a, b)
            // gives a; otherwise falls back to the base.
            return (expression as DeclarationExpressionSyntax)?.Designation
                ?.DescendantNodes()
                .OfType<SingleVariableDesignationSyntax>()
                .FirstOrDefault()?.Identifier ?? base.GetDeclarationExpressionIdentifier(expression);
        }

        public override bool? SyntaxNodeHasSideEffect(SyntaxNode expression)
        {
            if (expression is DeclarationExpressionSyntax || //out var dec
                expression is VariableDesignationSyntax) //is var i
            {
                return false;
            }

            return base.SyntaxNodeHasSideEffect(expression);
        }

        public override IEnumerable<SyntaxNode> GetMethodParameters(SyntaxNode node)
        {
            // The base result wins; only when it is null are a local function's parameters used.
            return base.GetMethodParameters(node) ?? (node as LocalFunctionStatementSyntax)?.ParameterList.Parameters;
        }

        public override bool SwitchHasPatternSyntax(SwitchStatementSyntax switchSyntax)
        {
            // True when any section has a pattern label such as case int i:, even if the rest are
            // constant labels.
            return switchSyntax.Sections.Any(section => section.Labels.Any(label => label is CasePatternSwitchLabelSyntax));
        }
    }
}
