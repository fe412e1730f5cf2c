/*
 * Resolves the Roslyn symbol behind a debugged value's internal name. The name is parsed as an
 * expression and bound speculatively at the debugger's current position in the latest parse data.
 * Results are cached per internal name, and the cache is cleared on break-state changes and on
 * entering design or run mode, because a symbol bound at one stop may not hold at the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DataValueSharedInterfaces;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Helpers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Services {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SymbolFinder {
        private readonly DebugController _debugController;
        private readonly Dictionary<string, ISymbol> _propertySymbolCache;

        [ImportingConstructor]
        public SymbolFinder(DebugController debugController) {
            try {
                _debugController = debugController;
                _propertySymbolCache = new Dictionary<string, ISymbol>();
                _debugController.BreakStateChanged += (s, args) => _propertySymbolCache.Clear();
                _debugController.EnterDesignMode += (s, args) => _propertySymbolCache.Clear();
                _debugController.EnterRunMode += (s, args) => _propertySymbolCache.Clear();
            } catch (Exception e) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",e);
            }
        }


        public ISymbol FindSymbolByDataValue(ProfilingServerShared.IDataValue dataValue) {
            // Values whose display name is classified as a special member are never looked up.
            if (DebugNodeClassifier.GetSpecialMemberType(dataValue.DisplayName) != SpecialNodeType.NotSpecial) {
                return null;
            }
            return FindSymbol(dataValue.InternalName);
        }

        public ISymbol FindSymbol(string internalName) {
            return _propertySymbolCache.GetOrCreateValue(internalName, GetPropertyImpl);
        }

        private ISymbol GetPropertyImpl(string internalName) {
            // ParseExpression does not throw on malformed text; it returns a node carrying
            // diagnostics, so binding it may yield a null symbol.
            var expExression = SyntaxFactory.ParseExpression(internalName);
            var parseData = _debugController.GetUpdatedParseData();
            if (parseData == null) {
                return null;
            }
            var semanticModel = parseData.SemanticModel.Compilation.GetSemanticModel(parseData.SyntaxTree);
            // Speculative binding treats the expression as if it were written at the break
            // position, so locals and members in scope there resolve. Symbol is null when binding
            // fails or is ambiguous, and candidate symbols are not returned.
            return semanticModel.GetSpeculativeSymbolInfo(parseData.DebuggerPostion, expExression, SpeculativeBindingOption.BindAsExpression).Symbol;
        }
    }
}
