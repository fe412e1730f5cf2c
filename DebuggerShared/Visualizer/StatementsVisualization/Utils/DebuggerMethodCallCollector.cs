/*
 * Captures method return values that the debugger reports while stepping and matches each one to a
 * Roslyn method or property symbol. DebuggerMethodCallCollector queues return-value events from
 * StartCollecting until Dispose. GetResults turns them, once, on the UI dispatcher, into
 * DebuggerMethodCallNode objects kept in a cached MethodCallQueue. Each node derives a method name
 * from the debugger's display name by stripping a version-specific postfix. IsCallToMethod and
 * IsCallToProperty compare that text with a symbol's containing type, name, operator or conversion
 * form, and CollectsCallsTo tells callers which return types can be captured at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Visualizer.StatementsVisualization.Utils
{
    class DebuggerMethodCallNode : IMethodCall
    {
        private readonly RoslynSyntaxUtilsBase _roslynSyntaxUtils;

        /// <summary>
        /// Maps operator method names from symbols to the operator text shown in the debugger's
        /// display name, for IsCallToMethod; a name missing from the table makes the lookup throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> _operatorDictionary = new Dictionary<string, string>
                                                                                     {
                                                                                         {"op_Decrement", "--"},
                                                                                         {"op_Increment", "++"},
                                                                                         {"op_UnaryNegation", "-"},
                                                                                         {"op_UnaryPlus", "+"},
                                                                                         {"op_LogicalNot", "!"},
                                                                                         {"op_RightShiftAssignment", ">>="},
                                                                                         {"op_MultiplicationAssignment", "*="},
                                                                                         {"op_SubtractionAssignment", "-="},
                                                                                         {"op_ExclusiveOrAssignment", "^="},
                                                                                         {"op_LeftShiftAssignment", "<<="},
                                                                                         {"op_ModulusAssignment", "%="},
                                                                                         {"op_AdditionAssignment", "+="},
                                                                                         {"op_BitwiseAndAssignment", "&="},
                                                                                         {"op_BitwiseOrAssignment", "|="},
                                                                                         {"op_Addition", "+"},
                                                                                         {"op_Subtraction", "-"},
                                                                                         {"op_Division", "/"},
                                                                                         {"op_Multiply", "*"},
                                                                                         {"op_Modulus", "%"},
                                                                                         {"op_BitwiseAnd", "&"},
                                                                                         {"op_ExclusiveOr", "^"},
                                                                                         {"op_LeftShift", "<<"},
                                                                                         {"op_RightShift", ">>"},
                                                                                         {"op_BitwiseOr", "|"},
                                                                                         {"op_Equality", "=="},
                                                                                         {"op_Inequality", "!="},
                                                                                         {"op_LessThanOrEqual", "<="},
                                                                                         {"op_LessThan", "<"},
                                                                                         {"op_GreaterThanOrEqual", ">="},
                                                                                         {"op_GreaterThan", ">"},
                                                                                         {"op_LogicalAnd", "&&"},
                                                                                         {"op_LogicalOr", "||"}
                                                                                     };

        /// <summary>
        /// Matches indexer accessors such as "Ns.List.this[int].get" after generic arguments are
        /// removed; the parameter list is not compared with the expected symbol.
        /// </summary>
        private static readonly Regex _indexerRegex = new Regex(@"(\w+\.)+this\[[^]]+\].[gs]et$");
        /// <summary>
        /// Example: "Ns.Vector.operator +" gives Prefix "Ns.Vector" and Operator "+".
        /// </summary>
        private static readonly Regex _operatorRegex = new Regex(@"^(?<Prefix>.+)\.operator (?<Operator>.+)$");
        /// <summary>
        /// Example: "Ns.Meters.explicit operator double" gives Prefix "Ns.Meters", CastType
        /// "explicit" and CastTo "double"; the prefix needs at least two dotted parts.
        /// </summary>
        private static readonly Regex _castRegex = new Regex(@"^(?<Prefix>\w+(?:\.\w+)+)\.(?<CastType>explicit|implicit) operator (?<CastTo>.+)$");
         
        public DebuggerMethodCallNode(IDataValue returnValue,
            ILanguageServiceVersionSpecific languageService)
        {
            ReturnValue = returnValue;
            _roslynSyntaxUtils = languageService.GetOrCreateRoslynSyntaxUtils();
        }

        /// <summary>
        /// Recomputed on every read, including the version lookup and, before major version 15,
        /// building a new Regex.
        /// </summary>
        public string MethodName => RemovePostfix();

        private string RemovePostfix()
        {
            var orignalString = ReturnValue.DisplayName;

            // Major version 15 and later strip a plain postfix, 12 to 14 use a format string, and
            // earlier versions keep the display name unchanged.
            int majorVersion = VisualStudioServices.GetVisualStudioVersion().Major;
            if (majorVersion >= 15)
                return RemovePostfixVS15(orignalString);
            if (majorVersion >= 12)
                return RemovePostfixVS12(orignalString);
            return orignalString;
        }

        private static string RemovePostfixVS15(string orignalString)
        {
            return orignalString.RemovePostfix(VisualStudioLocalizedStrings.ManagedReturnValuePostFixVS15);
        }

        private static string RemovePostfixVS12(string orignalString)
        {
            // The format's %s placeholder becomes a capture group, and group 1 is the method name;
            // when the pattern does not match, Groups[1].Value is an empty string.
            var returnByNameRegex = new Regex(VisualStudioLocalizedStrings.DebuggerFunctionReturnFormatVS12
                .Replace("%s", "(.*)"));

            return returnByNameRegex.Match(orignalString).Groups[1].Value;
        }

        public IDataValue ReturnValue { get; private set; }

        public static string GetShortMethodName(string methodName)
        {
            // Example: "Ns.Type.Method" gives "Method"; a name without dots is returned whole.
            return methodName.Split('.').Last();
        }

        public bool IsCallToProperty(IPropertySymbol expectedProperty)
        {
            // Strips generic argument lists, so "Ns.Box<int>.Value.get" becomes "Ns.Box.Value.get"
            // and matches a property named Value.
            var methodInDebuggerData = Regex.Replace(MethodName, "<[^>]*>", string.Empty);
            if (expectedProperty.IsIndexer)
            {
                return _indexerRegex.IsMatch(methodInDebuggerData);
            }
            // Only getters are matched, by the property's simple name and not its containing type.
            return methodInDebuggerData.EndsWith("." + expectedProperty.Name + ".get");
        }

        public bool IsCallToMethod(IMethodSymbol expectedMethod)
        {
            var expectedMethodPrefix = (expectedMethod).ContainingType.ToString();
            var expectedMethodName = (expectedMethod).Name;
            // Checks run from most to least specific: operator, conversion, extension method, then
            // local function or short name; the first form that applies decides the result.
            var match = _operatorRegex.Match(MethodName);
            if (match.Success && expectedMethod.IsOperator())
            {
                return match.Groups["Prefix"].Value == expectedMethodPrefix && 
                    match.Groups["Operator"].Value == _operatorDictionary[expectedMethodName];
            }

            var castMatch = _castRegex.Match(MethodName);
            if (castMatch.Success && expectedMethod.MethodKind == MethodKind.Conversion)
            {
                // Conversion symbol names carry a three-character prefix: "op_Explicit" gives
                // "explicit", which must equal the CastType group.
                var castTypeStr = expectedMethodName.Substring(3).ToLower();
                return castMatch.Groups["Prefix"].Value == expectedMethodPrefix &&
                       castMatch.Groups["CastTo"].Value == expectedMethod.ReturnType.ToString() &&
                       castMatch.Groups["CastType"].Value == castTypeStr;
            }
                
            var methodInDebuggerData = Regex.Replace(MethodName, "<[^>]*>", string.Empty);
            if (expectedMethod.IsExtensionMethod)
            {
                // Extension calls must match the full containing type and name exactly, after
                // generic arguments are removed.
                return methodInDebuggerData == expectedMethodPrefix + "." + expectedMethodName;
            }
            // Any local function symbol is accepted without comparing names; other methods match
            // on the last dotted segment, so a symbol named "IFoo.Bar" and debugger text
            // "Ns.Type.Bar" both give "Bar".
            return _roslynSyntaxUtils.IsLocalFunctionSymbol(expectedMethod) ||
                   GetShortMethodName(methodInDebuggerData) == GetShortMethodName(expectedMethod.Name.Split('.').Last());
        }
    }

    internal class DebuggerMethodCallCollector : IDisposable
    {
        /// <summary>
        /// Set by the first GetResults call; later calls return it even if more return values have
        /// been queued since then.
        /// </summary>
        private MethodCallQueue _results;
        /// <summary>
        /// Filled by OnReturnValueReceived in arrival order.
        /// </summary>
        private readonly Queue<IDebugReturnValueEvent2> _returnValues = new Queue<IDebugReturnValueEvent2>();

        public DebuggerMethodCallCollector()
        {
            
        }

        /// <summary>
        /// A new filter instance is created on each access.
        /// </summary>
        protected IMethodCallFilter Filter => new DebuggerMethodCallFilter();

        public void StartCollecting()
        {
            VisualStudioEvents.ReturnValueReceived += OnReturnValueReceived;
        }

        public void Dispose()
        {
            VisualStudioEvents.ReturnValueReceived -= OnReturnValueReceived;
        }

        public bool CollectsCallsTo(IMethodSymbol method)
        {
            if (method == null)
                return false;
            // Null gives false; otherwise anonymous, reference, enum and primitive special types
            // are collected, so a user-defined struct return is not.
            return  (method.ReturnType.IsAnonymousType ||
                     method.ReturnType.IsReferenceType ||
                     method.ReturnType.TypeKind == TypeKind.Enum ||
                     RoslynConsts.PrimitiveTypes.Contains(method.ReturnType.SpecialType));
        }

        protected IEnumerable<IMethodCall> GetResultsInternal(ILanguageServiceVersionSpecific languageService)
        {
            // Lazy: events are converted only when enumerated, and events whose value reports an
            // error are dropped by WhereNotNull.
            return _returnValues.Select(debugVal => CreateDebugMethodCall(debugVal, languageService))
                    .WhereNotNull();
        }

        [CanBeNull]
        private DebuggerMethodCallNode CreateDebugMethodCall(IDebugReturnValueEvent2 val,
            ILanguageServiceVersionSpecific languageService)
        {
            // A failing HRESULT from GetReturnValue throws here rather than producing null.
            Marshal.ThrowExceptionForHR(val.GetReturnValue(out IDebugProperty2 returnValue));
            var p = new VsSdkDebugProperty((IDebugProperty3)returnValue, 200);
            if (p.HasError)
                return null;
            return new DebuggerMethodCallNode(new DebugValue(p, false),
                languageService);
        }

        private void OnReturnValueReceived(object sender, ReturnValueEventArgs args)
        {
            _returnValues.Enqueue(args.Event);
        }

        /// <summary>
        /// Returns a collector that has not subscribed yet; StartCollecting must be called before
        /// stepping, and Dispose afterwards to unsubscribe.
        /// </summary>
        public static DebuggerMethodCallCollector Create(DebugController debugController,
            DebuggerBreakStateData stateBeforeStep)
        {
            return new DebuggerMethodCallCollector();
        }

        public MethodCallQueue GetResults(ILanguageServiceVersionSpecific languageService)
        {
            if (_results != null)
                return _results;

            // Dispatcher.Invoke blocks until the delegate has run on the UI thread, so _results is
            // assigned before it is returned below.
            Application.Current.Dispatcher.Invoke(() => _results =
                new MethodCallQueue(this.GetResultsInternal(languageService)
                    .Where(this.Filter.IsSupportedMethod)));
            return _results;
        }

        public bool CollectsCallsTo(IPropertySymbol property)
        {
            // A property without a getter has a null GetMethod, which the method overload turns
            // into false.
            return property != null && CollectsCallsTo(property.GetMethod);
        }
    }
}
