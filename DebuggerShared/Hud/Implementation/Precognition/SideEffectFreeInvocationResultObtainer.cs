/*
 * Supplies return values for invocations during predictive evaluation while guarding against side
 * effects in the debuggee. The side-effect analyzer checks each invocation, and every invocation
 * is recorded. Once any invocation has side effects, that and every later one on this instance are
 * answered by evaluating an expression built from the recorded invocations, or else by a
 * placeholder value. Before that point, calls go through the oblivious obtainer, and results of
 * methods in the user-permission repository are wrapped as side-effect causing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using EnvDTE;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    class SideEffectFreeInvocationResultObtainer : IInvocationResultObtainer
    {
        private readonly Debugger4 _debugger;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;
        private readonly ObliviousInvocationResultObtainer _other;
        private readonly UserPermissionRequiredMethodRepository _userPermissionRequiredMethodRepository;
        private readonly ILanguageServiceVersionSpecific _languageService;
        /// <summary>
        /// Never reset, so one side-effecting call affects every later answer of this instance.
        /// </summary>
        private bool _foundSideEffects;
        /// <summary>
        /// Recorded invocations, kept so that only outermost calls remain.
        /// </summary>
        private readonly List<Tuple<SyntaxNode, SemanticModel>> _evaluatedInvocations = new List<Tuple<SyntaxNode, SemanticModel>>();
        /// <summary>
        /// Auto-properties and pure invocations are not counted as side effects.
        /// </summary>
        private readonly SideEffectAnalysisOptions _analysisOptions = new SideEffectAnalysisOptions() {
            ConsiderAutoPropertiesAsSideEffects = false,
            ConsiderPureInvocationsAsSideEffects =  false
        };

        public SideEffectFreeInvocationResultObtainer(Debugger4 debugger, SideEffectAnalyzer sideEffectAnalyzer, UserPermissionRequiredMethodRepository userPermissionRequiredMethodRepository, ILanguageServiceVersionSpecific languageService)
        {
            _other = new ObliviousInvocationResultObtainer(debugger);
            _debugger = debugger;
            _sideEffectAnalyzer = sideEffectAnalyzer;
            _userPermissionRequiredMethodRepository = userPermissionRequiredMethodRepository;
            _languageService = languageService;
        }
        public IDataValue GetInvocationReturnValue(SemanticModel model, ISymbol s, SyntaxNode n)
        {
            _foundSideEffects |= _sideEffectAnalyzer.HasSideEffects(model, n, _analysisOptions);
            RecordInvocation(model, n);
            
            IDataValue result = null;
            if (_foundSideEffects)
            {
                // A null from the evaluator, for example on older Visual Studio or when no
                // expression can be built, falls back to a placeholder carrying the symbol.
                result = EvaluateWithILInterperter() ?? new SideEffectCausingValue(s);
            }
            else
            {
                result = _other.GetInvocationReturnValue(model, s, n);
                // Even a result computed without side effects is marked for these methods, with
                // the computed value kept inside the wrapper.
                if (_userPermissionRequiredMethodRepository.Contains(s)) {
                    result = new SideEffectCausingValue(s, result);
                }
            }
            // Void methods yield null unless the value represents a thrown exception, so only
            // their exceptions surface.
            if (s.IsVoidMethod() && result != null && !result.RepresentsThrownException)
            {
                return null;
            }
            return result;
        }

        private IDataValue EvaluateWithILInterperter() {
            var visualStudioVersion = VisualStudioServices.GetVisualStudioVersion();
            // Visual Studio versions below 14 return null here, which makes the caller use the
            // placeholder.
            if (visualStudioVersion.Major < 14) {
                return null;
            }
            // Returns null when no expression can be built from the recorded invocations.
            var expression = _languageService.GetOrCreateRoslynSyntaxUtils().GetPredictExpressionToEvaluate(_evaluatedInvocations);
            if (expression == null)
                return null;
            var value = _debugger.EvaluateWithSideEffects(expression, Consts.SimplifyTimeoutMs);
            if (value is InvalidDataValue) {
                _debugger.EvaluateWithSideEffects("1,nse", Consts.DEBUGGER_TIMEOUT_MILISEC);
            }
            // Values that are not DebugValue become null, so the caller falls back to the
            // placeholder.
            return value as DebugValue;
        }

        private void RecordInvocation(SemanticModel model, SyntaxNode syntaxNode) {
            // For a(b()), b() is recorded first; recording a(...) then removes b(), because a's
            // node is among the ancestors of b's node.
            _evaluatedInvocations.RemoveAll(tuple => tuple.Item1.AncestorsAndSelf(true).Contains(syntaxNode));
            _evaluatedInvocations.Add(Tuple.Create(syntaxNode, model));
        }
    }
}
