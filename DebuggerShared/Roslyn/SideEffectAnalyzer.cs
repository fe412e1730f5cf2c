/*
 * Decides whether evaluating a Roslyn syntax node could have side effects by walking the node and
 * all its descendants, reporting true as soon as any one node is judged to have one. For each node
 * it first asks a language-specific syntax check, then resolves the node's symbol and clears
 * built-in operators, namespaces, array indexing and anonymous-type properties. When the options
 * allow, it also clears repository-listed methods and auto-properties. Methods and properties with
 * a single declaration are followed into their source and analysed recursively, with a shared list
 * of visited symbols breaking cycles. All option flags default to true, the most cautious setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Roslyn
{
    public class SideEffectAnalysisOptions
    {
        public SideEffectAnalysisOptions()
        {
            ConsiderPropertyReadAsSideEffect = true;
            ConsiderAutoPropertiesAsSideEffects = true;
            ConsiderPureInvocationsAsSideEffects = true;
        }

        public bool ConsiderPropertyReadAsSideEffect { get; set; }
        public bool ConsiderAutoPropertiesAsSideEffects { get; set; }
        public bool ConsiderPureInvocationsAsSideEffects { get; set; }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SideEffectAnalyzer
    {
        private readonly IMethodRepository _methodRepository;
        private readonly RoslynSyntaxUtilsBase _roslynUtils;
        private readonly IRoslynServices _roslynServices;

        /// <summary>
        /// Any exception while wiring dependencies is logged without showing UI and is not
        /// propagated to the composition container.
        /// </summary>
        [ImportingConstructor]
        public SideEffectAnalyzer(AllowedEvaluationMethodRepository methodRepository, ILanguageServiceFactory languageService, IRoslynServices roslynServices)
        {
            try
            {
                _roslynServices = roslynServices;
                _methodRepository = methodRepository;
                _roslynUtils = ((ILanguageServiceVersionSpecific)languageService.GetOrCreate()).GetOrCreateRoslynSyntaxUtils();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public bool HasSideEffects(SemanticModel model, SyntaxNode expression, SideEffectAnalysisOptions analysisOptions)
        {
            // Each top-level call starts with a fresh visited-symbol list that is shared by all
            // the recursion beneath it.
            return HasSideEffects(model, expression, analysisOptions, new List<ISymbol>());
        }

        protected bool HasSideEffects(SemanticModel model, SyntaxNode expression, SideEffectAnalysisOptions analysisOptions, List<ISymbol> prevCalls)
        {
            // Any stops at the first node, in DescendantNodesAndSelf order, that reports a side
            // effect.
            return expression.DescendantNodesAndSelf().Any(n => HasSideEffectsInternal(model, n, analysisOptions, prevCalls));
        }

        private bool HasSideEffectsInternal(SemanticModel model, SyntaxNode expression, SideEffectAnalysisOptions analysisOptions, List<ISymbol> prevCalls)
        {
            // A null result means the syntax check cannot decide, and analysis continues; a
            // non-null value is final for this node.
            var potentialSideEffect = _roslynUtils.SyntaxNodeHasSideEffect(expression);
            if (potentialSideEffect != null)
                return potentialSideEffect.Value;

            // We don't consider array access as set:
            var arrayAccess = expression as ElementAccessExpressionSyntax;
            if (arrayAccess != null)
            {
                // Only indexing into an actual array type is exempt; indexers on other types fall
                // through to symbol analysis.
                if (model.GetTypeInfo(arrayAccess.Expression).Type.IsArrayType())
                    return false;
            }          

            var symbol = model.GetSymbolInfo(expression).Symbol;

            // A cast whose symbol does not resolve is treated as free; any other unresolved node
            // is assumed to have side effects.
            if (expression is CastExpressionSyntax && symbol == null) {
                 return false;
             }

            if (symbol == null)
            {
                return true;
            }


            if (symbol.IsBuiltinOperator())
            {
                return false;
            }

            if (symbol.Kind == SymbolKind.Namespace)
                return false;

            // The method repository is consulted only when pure invocations are not treated as
            // side effects.
            if (!analysisOptions.ConsiderPureInvocationsAsSideEffects)
            {
                if (_methodRepository.Contains(symbol))
                    return false;
            }

            if (!analysisOptions.ConsiderAutoPropertiesAsSideEffects)
            {
                if (symbol.IsAutoProperty())
                    return false;
            }

            //Anonymous property creation results in a method
            if (symbol.IsAnonymousTypeProperty())
                return false;
                

            //If we have only 1 syntax reference - it may be a method we can analyze
            if (symbol.DeclaringSyntaxReferences.Count() == 1)
            {

                // Only methods and properties are followed into their declarations; other
                // single-declaration symbols fall through.
                if (symbol.Kind == SymbolKind.Method || symbol.Kind == SymbolKind.Property)
                {
                    var syntaxReference = symbol.DeclaringSyntaxReferences.First();
                    var methodSyntax = syntaxReference.SyntaxTree.GetRoot().FindNode(syntaxReference.Span);

                    // An unsealed virtual, override or abstract member, or one with no block body,
                    // counts as a side effect. A sealed override falls through and is analysed.
                    var isVirtual = symbol.IsOverride || symbol.IsVirtual || symbol.IsAbstract;
                    var body = methodSyntax.DescendantNodes().OfType<BlockSyntax>();
                    if (body.IsEmpty() || isVirtual)
                    {
                        //There's nothing in the method, it's just an interface method. If it's virtual we don't care.
                        if (!symbol.IsSealed)
                        {
                            //Since it's virtual we can't really know what's going on.
                            return true;
                        }
                    }


                    //To detect cycles let's check if the nested symbol is already invoked
                    if (prevCalls.Contains(symbol))
                        return false;

                    // The symbol is added before recursing and is never removed, so a symbol seen
                    // once anywhere in this top-level call is treated as free if it is reached
                    // again.
                    prevCalls.Add(symbol);

                    // The caller's model is reused when the declaration is in the same tree;
                    // otherwise a model is fetched for the declaring tree.
                    var lookupModel = (expression.SyntaxTree == methodSyntax.SyntaxTree) ? model : _roslynServices.GetSemanticModel(methodSyntax.SyntaxTree);

                    //Let's recurse with the nested method
                    return HasSideEffects(lookupModel, methodSyntax, analysisOptions, prevCalls);
                }
            }

            // For nodes other than anonymous methods, a non-method symbol counts only as an
            // invoked event or, if reads are enabled, as a property. Locals, fields, parameters
            // and types return false. Methods and anonymous methods reach true.
            if (!expression.IsAnonymousMethod())
            {
                if (symbol.Kind != SymbolKind.Method)
                {
                    if (symbol.Kind != SymbolKind.Event || !(expression is InvocationExpressionSyntax))
                        return symbol.Kind == SymbolKind.Property && analysisOptions.ConsiderPropertyReadAsSideEffect;
                }
            }



            return true;
        }
    }
}
