/*
 * Collects the values that a debugged variable can be compared with: locals and parameters visible
 * at the debugger position, fields of the enclosing type, and values saved in settings.
 * GetCandidates finds the innermost executable context at the break position and merges the three
 * sources. Each source drops names in the exclusion list and types that AreTypesComparable rejects
 * against the target type. Each candidate carries a Lazy evaluator, so nothing is read from the
 * debuggee until its value is requested. Locals and fields are evaluated by name through the DTE
 * debugger, while saved values are deserialized from their JSON file.
 */
using ProfilingServerShared;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;
using System.ComponentModel.Composition;
using System.Collections.Immutable;
using System.Windows;
using System.Reflection;
using System.Windows.Threading;
using System.Collections;
using System.Threading.Tasks.Dataflow;
using Task = System.Threading.Tasks.Task;

namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    [Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class ComparisonCandidateFinder
    {
        /// <summary>
        /// A common base class that Is one of these types does not by itself make two types
        /// comparable.
        /// </summary>
        static readonly Type[] _doNotCompareTypes = new Type[] { typeof(FrameworkElement), typeof(DispatcherObject) };
        
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public ComparisonCandidateFinder(DebugController debugController)
        {
            // Any exception raised here is logged without showing the error notification UI, so
            // the constructor still completes.
            try
            {
                _debugController = debugController;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
		}

        /// <summary>
        /// Goes over all the different scopes and gets a collection of comparable variables
        /// </summary>
        /// <param name="except"> use to pass in a variable name that should not be compared</param>
        public IEnumerable<ComparisonCandidate> GetCandidates(DebuggerBreakParseData parseData, ITypeSymbol compareToType, IEnumerable<string> except)
        {
            // A null parse data or a null target type yields an empty sequence instead of an
            // exception.
            if (parseData == null || compareToType == null)
            {
                return Enumerable.Empty<ComparisonCandidate>();
            }

            // The innermost executable context around the debugger position supplies the
            // parameters for locals and the starting point for the field search.
            var currentExecutableContext = parseData.SemanticModel.SyntaxTree.GetRoot().GetMostNestedExecutableContext(parseData.DebuggerPostion);

            // Locals and saved values are already lists when this array is built, whereas fields
            // come from a lazy iterator and are produced only when the result is enumerated.
            return new[] {
                GetLocals(parseData.SemanticModel, currentExecutableContext, parseData.DebuggerPostion, compareToType, except, parseData.SymbolsAvailableAtDebuggerPosition),
                GetFields(parseData.SemanticModel, currentExecutableContext, compareToType, except),
                GetSavedValues(compareToType)
            }.SelectMany(candidates => candidates);
        }

        private ComparisonCandidate CreateCandidateFromSettings(SavedValueUniques savedValueUniques)
        {
            var context = new JsonSerializationEngine.SerializeAndDeserializeContext(savedValueUniques.FilePath);

            // The deserializer is created inside the Lazy, so it uses the parse data current at
            // evaluation time rather than at candidate creation.
            Lazy<IDataValue> evaluateFunc = new Lazy<IDataValue>(()=> new JsonSerializationEngine(this._debugController.GetUpdatedParseData().SemanticPosition).DeserializeInDebugger(context, savedValueUniques.Name, null));
            var latestParseData = _debugController.GetUpdatedParseData();

            if (latestParseData != null)
            {
                // The saved type name is bound speculatively at the debugger position so it
                // resolves against the code in scope there; without parse data the candidate gets
                // a null type, which AreTypesComparable rejects, so GetSavedValues drops it.
                var typeInfoFromComparisonPosition = latestParseData.SemanticModel.GetSpeculativeTypeInfo(latestParseData.DebuggerPostion, SyntaxFactory.ParseTypeName(savedValueUniques.Type), SpeculativeBindingOption.BindAsTypeOrNamespace);
                return new ComparisonCandidate(ComparisonCandidateType.SavedValue, savedValueUniques.Name, typeInfoFromComparisonPosition.Type, evaluateFunc);
            }
            return new ComparisonCandidate(ComparisonCandidateType.SavedValue, savedValueUniques.Name, null, evaluateFunc);
        }

        public static IEnumerable<ComparisonCandidate> GetLocals(SemanticModel semanticModel,
            SyntaxNode codeContext,
            int position,
            ITypeSymbol type,
            IEnumerable<string> except,
            ImmutableArray<ISymbol> availableSymbols)
        {
            // Parameters of the context are mapped to their declared symbols and combined with the
            // locals visible at the position, then materialized with ToList.
            return CreateCandidates(ComparisonCandidateType.LocalVariable,type,except,codeContext.GetExecutableContextParameters().Select(p=>semanticModel.GetDeclaredSymbol(p)),semanticModel.GetLocalVariablesInContext(position,availableSymbols)).ToList();
        }
        private static IEnumerable<ComparisonCandidate> CreateCandidates(ComparisonCandidateType candidateType,ITypeSymbol compareToType,IEnumerable<string> except,params IEnumerable<ISymbol>[] symbolEnumerables)
        {
            // Distinct removes a symbol that appears in more than one input sequence, so each
            // symbol yields at most one candidate.
            var symbols = symbolEnumerables.SelectMany(s=>s).Distinct().ToArray();

            foreach (ISymbol symbol in symbols)
            {
                // Locals, fields and parameters become candidates; any other kind of symbol maps
                // to null and is skipped.
                var candidate = new SwitchOnType<ISymbol, ComparisonCandidate>(symbol)
                    .Case<ILocalSymbol>(s => CreateCandidate(candidateType, s.Name, s.Type, compareToType, except))
                    .Case<IFieldSymbol>(s => CreateCandidate(candidateType, s.Name, s.Type, compareToType, except))
                    .Case<IParameterSymbol>(s => CreateCandidate(candidateType, s.Name, s.Type, compareToType, except))
                    .Default(s => null);
                if (candidate != null)
                {
                    yield return candidate;
                }
            }
        }

        private static ComparisonCandidate CreateCandidate(ComparisonCandidateType candidateType, string name,
            ITypeSymbol type, ITypeSymbol compareToType, IEnumerable<string> except)
        {
            // For an unresolved type, the first candidate symbol Roslyn offers is used as the
            // type, and with no candidates the variable is dropped; if that symbol is not a type,
            // the cast gives null and AreTypesComparable returns false.
            if (type is IErrorTypeSymbol)
            {
                if (!((IErrorTypeSymbol)type).CandidateSymbols.Any())
                {
                    return null;
                }
                type = ((IErrorTypeSymbol)type).CandidateSymbols.First() as ITypeSymbol;
            }

            if (except.Contains(name) || !AreTypesComparable(type, compareToType))
            {
                return null;
            }
            return new ComparisonCandidate(candidateType, name, type,GetEvaluateFunc(name));
        }

        private static Lazy<IDataValue> GetEvaluateFunc(string expressionText)
        {
            // The expression is the variable's name; it runs with side effects allowed only when
            // Value is first read, and the Lazy caches that result.
            return new Lazy<IDataValue>(() =>
            {

                return VisualStudioServices.DteDebugger.EvaluateWithSideEffects(expressionText);
            });
        }

        private IEnumerable<ComparisonCandidate> GetSavedValues(ITypeSymbol variableType)
        {
            // Every saved value is first turned into a candidate, which resolves its type, and
            // only then is it filtered against the target type.
            var comparisonCandidates =
                    ElviRioSettings.Default.SavedValues.Select(CreateCandidateFromSettings).ToList().Where(candidate=>AreTypesComparable(variableType, candidate.TypeSymbol));
            
            return comparisonCandidates.ToList();
        }

        /// <summary>
        /// Checks if a collection of types, has a shared base type (minus some base types we want to ignore which arent really meaningfull 
        /// valuer comparers (like FrameworkElement))
        /// </summary>
        public static bool AreTypesComparable(params ITypeSymbol[] types)
        {
            // Any null type makes the set incomparable, for example a saved value whose type name
            // could not be bound.
            if (types.Any(t => t == null))
            {
                return false;
            }

            Func<ITypeSymbol, bool> specialObjectTypeCheck =
                                                                                                                                        t => t.SpecialType == SpecialType.System_Object;
            // Object matches only object: (object, object) gives true, while (object, string)
            // gives false.
            if (types.Any(specialObjectTypeCheck))
            {
                return types.All(specialObjectTypeCheck);
            }

            // When the helper returns an item type for every input, those item types replace the
            // inputs; if any input yields null, the original types are compared.
            var typeArguments = types.Select(RoslynTypeExtensions.GetTypesOfItemsInIEnumerable).ToArray();

            if (typeArguments.All(t => t!=null))
            {
                types = typeArguments;
            }
            var commonBaseClass = CommonAncestry.GetCommonBaseClass(types);

            var commonInterfaces = CommonAncestry.GetCommonInterfaces(types);
            
            // Comparable when the shared base class is neither listed in RoslynConsts.BaseClrTypes
            // nor one of the excluded UI types, or when some common interface has properties.
            return ((!RoslynConsts.BaseClrTypes.Contains(commonBaseClass.SpecialType) &&
                    _doNotCompareTypes.All(t => !commonBaseClass.Is(t))) ||
                commonInterfaces.Any(t => t.HasAnyPropertries()));
        }

        public static IEnumerable<ComparisonCandidate> GetFields(SemanticModel semanticModel, SyntaxNode codeContext,
            ITypeSymbol compareToType, IEnumerable<string> except)
        {
            // We need to get the first non-anonymous method code context because the code context we find
            // here might be a block syntax of an anonymous method, which don't have a declared symbol
            var firstMethodInScope = semanticModel.SyntaxTree.GetRoot().GetMostNestedNonAnonymousExecutableContext(codeContext.SpanStart);

            // With no enclosing non-anonymous context, no fields are offered.
            if(firstMethodInScope == null) { return Enumerable.Empty<ComparisonCandidate>(); }

            var codeContextSymbol = semanticModel.GetDeclaredSymbol(firstMethodInScope);
            // GetMembers returns only members declared on the containing type itself; implicitly
            // declared fields, such as compiler-generated backing fields, are skipped.
            IEnumerable<IFieldSymbol> symbols = codeContextSymbol.ContainingType.GetMembers().OfType<IFieldSymbol>()
                .Where(f => !f.IsImplicitlyDeclared);

            // If we're in a static method or an anonymous method inside a static method, 
            // we'll only show static members
            if (codeContextSymbol.IsStatic || (codeContext.IsAnonymousMethod() && codeContext.DescendantNodes().Any(d=>d.Kind()==SyntaxKind.ThisKeyword)))
            {
                symbols = symbols.Where(s => s.IsStatic);    
            }

            // Fields pass through the same exclusion and type filters as locals and are tagged as
            // Field candidates.
            return CreateCandidates(ComparisonCandidateType.Field, compareToType, except, symbols);
        }

		
	}
}
