/*
 * Tracks one foreach loop while the debugger is paused. It holds the loop's syntax node, its
 * source path and iteration counters, and can ask the debugger to evaluate the iterated expression
 * so the whole collection and its last index are captured. Before evaluating without the caller's
 * leave, IsSafeToReiterate uses the Roslyn semantic model to check three things: the expression
 * names a field or local, the side-effect analyzer reports no side effects, and the type the
 * debugger reports sits under System.Collections. GetCollection then evaluates the expression with
 * side effects allowed, and LoopHasStarted compares the debugger position with the loop's start
 * positions.
 */
using SolvaVex.Infrastructure.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using EnvDTE80;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;
using ReflectionMagic;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.ForEach
{
    public class ForeachStatementData
    {
        private readonly Debugger4 _debugger;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        public ForeachStatementData([NotNull] SideEffectAnalyzer sideEffectAnalyzer, [NotNull] ForEachStatementSyntax foreachStatement, string codeFilePath)
        {
            _sideEffectAnalyzer = sideEffectAnalyzer;
            _debugger = VisualStudioServices.DteDebugger;
            ForeachStatement = foreachStatement;
            CodeFilePath = codeFilePath;
            // -1 marks that no iteration has been recorded yet, and only internal code can change
            // it.
            CurrentIteration = -1;
        }


        public int CurrentIteration { get; internal set; }
        public bool IsArray { get; set; }
        /// <summary>
        /// Stays null until LoadAllItemsIfPossible captures a collection, then holds what
        /// GetIndexOfOfLastIndexMember returns for it.
        /// </summary>
        public uint? TotalIterations { get; internal set; }
        [NotNull]
        public ForEachStatementSyntax ForeachStatement { get; set; }

        public string CodeFilePath { get; set; }

        

        [CanBeNull]
        private int? GetCollectionCount([NotNull] DebuggerBreakStateData state)
        {
            var thingBeingIterated = ForeachStatement.Expression;

            if (IsSafeToReiterate(state.GetUpdatedParseData().SemanticModel, thingBeingIterated))
            {
                // The count text is the expression's source text plus ".Count", so for "items" the
                // debugger evaluates "items.Count". When the reiterate check fails, null is
                // returned without evaluating anything.
                string countExpressionText = thingBeingIterated + ".Count";

                return _debugger.GetNumericExpressionValue<int>(countExpressionText);
            }

            return null;
        }

        public string FailureReason { get; private set; }
        public void LoadAllItemsIfPossible(bool allowSideEffects, [NotNull] DebuggerBreakStateData state)
        {
            var thingBeingIterated = ForeachStatement.Expression;

            if (VsSDKExpressionEvaluator.CanEvaluateExpression(thingBeingIterated))
            {
                // When the caller allows side effects, the safety check is skipped. Otherwise the
                // collection is loaded only for a side-effect-free field or local of a
                // System.Collections type. If either test fails, no property is set.
                if (allowSideEffects || IsSafeToReiterate(state.GetUpdatedParseData().SemanticModel, thingBeingIterated))
                {
                    var semanticModel = state.GetUpdatedParseData().SemanticModel;
                    var expressionText = thingBeingIterated.ToString();

                    {
                        DebugValue collection = GetCollection(expressionText);

                        TotalIterations = collection.GetIndexOfOfLastIndexMember();
                        CollectionBeingIterated = collection;
                    }
                }
            }



            return;
        }

        public IDataValue CollectionBeingIterated { get; internal set; }


        private static bool IsSafeDotNetCollection(Microsoft.CodeAnalysis.ITypeSymbol type)
        {
            // Matching is by display-name prefix, so "System.Collections.Generic.List<int>"
            // passes, while a type that is exactly IEnumerable or IEnumerable<T> fails even though
            // its name has the prefix.
            return
                type.ToDisplayString().StartsWith("System.Collections") &&
                type.SpecialType != SpecialType.System_Collections_IEnumerable &&
                type.SpecialType != SpecialType.System_Collections_Generic_IEnumerable_T;
        }

        private bool IsSafeToReiterate(Microsoft.CodeAnalysis.SemanticModel model, ExpressionSyntax thingBeingIterated)
        {
            var typeInfo = model.GetSymbolInfo(thingBeingIterated);

            if (typeInfo.Symbol != null &&
                typeInfo.Symbol.Kind.In(SymbolKind.Field,SymbolKind.Local))
            {
                if (!_sideEffectAnalyzer.HasSideEffects(model, thingBeingIterated, new SideEffectAnalysisOptions()))
                {
                    var expressionText = thingBeingIterated.ToString();

                    // The type is judged by the value the debugger evaluates, not by the symbol's
                    // declared type from the semantic model.
                    var typeSymbol = VisualStudioServices.DteDebugger.EvaluateWithoutSideEffects(expressionText,Consts.DEBUGGER_TIMEOUT_MILISEC).GetConcreteType();

                    
                    return IsSafeDotNetCollection(typeSymbol);
                }
            }



            return false;
        }

        private DebugValue GetCollection(string expressionText)
        {
            var debugValue = (DebugValue)_debugger.EvaluateWithSideEffects(expressionText, Consts.DEBUGGER_TIMEOUT_MILISEC);
            // A value implementing ICollection or ICollection<T> without a type proxy is evaluated
            // again wrapped in a ToArray call, so "items" becomes
            // "System.Linq.Enumerable.ToArray(items)".
            if (IsNotShownAsCollectionDueToCsharpEELimitation(debugValue))
            {
                expressionText = string.Format("System.Linq.Enumerable.ToArray({0})", expressionText);

                debugValue = (DebugValue)_debugger.EvaluateWithSideEffects(expressionText, Consts.DEBUGGER_TIMEOUT_MILISEC);
            }


            // Uses the results view node when GetResultsViewNode returns one, otherwise the
            // evaluated value itself.
            return debugValue.GetResultsViewNode() ?? debugValue;

        }

        private static bool IsNotShownAsCollectionDueToCsharpEELimitation(DebugValue debugValue)
        {
            var concreteType = debugValue.GetConcreteType();

            return !debugValue.CheckIsUsingTypeProxy() && (concreteType.ImplementsInterface(typeof(ICollection<>)) || concreteType.ImplementsInterface(typeof(ICollection)));
        }

        public static bool LoopHasStarted(ForEachStatementSyntax foreachStatement, DebuggerPosition debuggerLocation)
        {
            // The loop counts as started unless the debugger sits at the start of the foreach
            // statement or at the start of its iterated expression. Any other position returns
            // true, including one outside the loop.
            return debuggerLocation != foreachStatement.GetStartLocation()
                   && debuggerLocation != foreachStatement.Expression.GetStartLocation();
        }
    }
}
