/*
 * Finds, around a debugger position, the statement to visualize and the variables read in it.
 * GetStatement climbs from the node at the position to the nearest ancestor the language-specific
 * syntax utilities accept, and GetNodeToVisualize hands that statement back to the same utilities.
 * The for and foreach handlers narrow a loop to the part holding the position.
 * GetVariablesUsedInStatement, the only member needing an instance, filters a statement's
 * expressions by symbol kind and drops those the side-effect analyzer flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using IRoslynServices = SolvaVex.Infrastructure.Common.IRoslynServices;

namespace DebuggerShared.Visualizer.Controller
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyStatementFinder
    {
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        [ImportingConstructor]
        public SimplifyStatementFinder(SideEffectAnalyzer sideEffectAnalyzer)
        {
            try
            {
                _sideEffectAnalyzer = sideEffectAnalyzer;
            }
            catch (Exception e)
            {
                // Failures are logged without the error UI instead of escaping MEF composition.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public static SyntaxNode GetNodeToVisualize(SemanticModel semanticModel, int debuggerPostion)
        {
            var lastStatement = GetStatement(semanticModel, debuggerPostion);
            return GetRoslynUtils().GetNodeToVisualize(lastStatement, debuggerPostion);
        }

        /// <summary>
        /// Created on first use from the language service factory and then shared by all the static
        /// members.
        /// </summary>
        private static RoslynSyntaxUtilsBase _roslynUtils;

        private static RoslynSyntaxUtilsBase GetRoslynUtils()
        {
            if (_roslynUtils == null)
            {
                _roslynUtils = ((ILanguageServiceVersionSpecific)VisualStudioServices.ComponentModel.GetService<ILanguageServiceFactory>().GetOrCreate()).GetOrCreateRoslynSyntaxUtils();
            }
            return _roslynUtils;
        }

        public static ExpressionSyntax HandleForeachStatement(ForEachStatementSyntax n, int debuggerPosition)
        {
            // Only a position inside the collection expression selects it; a position elsewhere in
            // the loop gives null.
            if (!n.Expression.Span.Contains(debuggerPosition))
                return null;
            return n.Expression;
        }

        public static SyntaxNode GetStatement(SemanticModel semanticModel, int debuggerPostion)
        {
            // Null when neither the node at the position nor any of its ancestors can be
            // visualized.
            return
                semanticModel.SyntaxTree.GetRoot().FindNode(new Microsoft.CodeAnalysis.Text.TextSpan(debuggerPostion, 0)).AncestorsAndSelf(true).FirstOrDefault(
                    n => GetRoslynUtils().CanBeVisualized(n));
        }

        public static SyntaxNode HandleForStatement(ForStatementSyntax n, int debuggerPostion)
        {
            // Outside the incrementors, the child holding the position is returned, such as the
            // condition or the body; this is null when that child is a token. A position in the
            // incrementors keeps the whole loop.
            if (!n.Incrementors.Span.Contains(debuggerPostion))
                return n.ChildThatContainsPosition(debuggerPostion).AsNode();
            return n;
        }

        public IEnumerable<ExpressionSyntax> GetVariablesUsedInStatement(SyntaxNode statement, SemanticModel semanticModel, SideEffectAnalysisOptions analysisOptions)
        {
            if (statement == null)
                return Enumerable.Empty<ExpressionSyntax>();

            Func<ISymbol, bool> isFieldOrLocalOrParameter = s =>
                s is IFieldSymbol || s is ILocalSymbol || s is IParameterSymbol
                || ((s is IPropertySymbol) && (s as IPropertySymbol).IsIndexer)
                || ((s is IEventSymbol) && (s.IsCompilerGeneratedEvent()))
                || ((s is ITypeSymbol) && ((ITypeSymbol)s).TypeKind == TypeKind.TypeParameter)
                ;

            // The query is lazy, so side-effect analysis runs only when the result is enumerated.
            // Anonymous method bodies are not entered, expressions with the same text appear once,
            // and the name after a dot is dropped. For sum += values[i] with no side effects, the
            // result holds sum, values[i], values and i.
            return
                (from n in statement.DescendantNodesAndSelf(n => !n.IsAnonymousMethod()).OfType<ExpressionSyntax>().DistinctBy(n => n.ToString())
                 where !IsMemberAccessMemberName(n)
                 where n.IsKind(SyntaxKind.ElementAccessExpression) || n.IsKind(SyntaxKind.ElementBindingExpression)
                       || isFieldOrLocalOrParameter(semanticModel.GetSymbolInfo(n).Symbol)
                 where !_sideEffectAnalyzer.HasSideEffects(semanticModel, n, analysisOptions)
                 select n);
        }

        private static bool IsMemberAccessMemberName(ExpressionSyntax n)
        {
            var parent = n.Parent as MemberAccessExpressionSyntax;
            return parent != null && n == parent.Name;
        }
    }
}
