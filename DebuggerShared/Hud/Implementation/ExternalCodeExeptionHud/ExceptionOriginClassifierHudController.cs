/*
 * When the debugger breaks on an intercepted exception, this controller finds the call-stack entry
 * next to the current break line and highlights the one property access or invocation in the next
 * statement that matches it. The overridden InitiateHudUpdate gets the current exception from the
 * interceptor. The private overload then gets fresh parse data, finds the frame with
 * FindCurrentFrame, and branches on whether the frame is a property. Method frames go through
 * HandleExceptionInMethod, where the precognition analyzer may narrow the highlight to a single
 * argument. Every result is sent to the base class through UpdateCurrentTargets.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Roslyn;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.Common.Services;
namespace DebuggerShared.Hud.Implementation.ExternalCodeExeptionHud
{
    /// <summary>
    /// Shared creation policy makes MEF give every importer this same instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
	internal class ExceptionOriginClassifierHudController : HudVisualizationControllerBase, IStartable
	{
        /// <summary>
        /// Obtained once in the constructor from the factory's GetOrCreate; if that throws, the
        /// error is only logged and this field stays unset.
        /// </summary>
        private readonly IExceptionInterceptor _exceptionInterceptor;
        /// <summary>
        /// Used by GetOffendingExpression to narrow a method-call highlight to the expression that
        /// caused the exception.
        /// </summary>
        private ExceptionPrecognitionAnalyzer _exceptionPrecognitionAnalyzer;

        [ImportingConstructor]
        public ExceptionOriginClassifierHudController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, ExceptionOriginTextWarningVisualization visualization, ExceptionInterceptorFactory exceptionInterceptorFactory, ExceptionPrecognitionAnalyzer exceptionPrecognitionAnalyzer, VisualizationCoordinatorFactory visualizationCoordinatorFactory) :
            base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            // Failures while taking dependencies are logged without showing UI, so the constructor
            // itself does not throw during composition.
            try
            {
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();
                _exceptionPrecognitionAnalyzer = exceptionPrecognitionAnalyzer;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
        }


        /// <summary>
        /// Does nothing when the interceptor reports no current exception, so the targets shown
        /// before stay as they are.
        /// </summary>
        protected override void InitiateHudUpdate()
        {
            var lastException = _exceptionInterceptor.GetCurrentException();
	        if (lastException != null)
	        {
	            InitiateHudUpdate(lastException);
	        }
	    }
        
        /// <summary>
        /// Looks for the current break file and line in the call stack and returns the entry just
        /// before it in the list. This happens only when the first and last matching indices are
        /// the same and above 0. If the line appears more than once, as in recursion through the
        /// same line, or only at index 0, the result is null. Example: a single match at index 3
        /// returns element 2.
        /// </summary>
        private StackTraceElement FindCurrentFrame(IEnumerable<StackTraceElement> callStack, DebuggerBreakParseData parseData)
        {
            var fileName = parseData.ParsedFilePath;
            var currLine = parseData.DebuggerLocation.Line;
            // Reuses the sequence when it is already a list, so the two index searches do not
            // enumerate it twice.
            var callStackList = callStack as IList<StackTraceElement> ?? callStack.ToList();
            var firstIndex = callStackList.FirstIndexWhere((ste, i) => (fileName.IsSameFileName(ste.SourceFile) && ste.LineNumber == currLine));
            var lastIndex = callStackList.LastIndexWhere((ste) => (fileName.IsSameFileName(ste.SourceFile) && ste.LineNumber == currLine));
            if (firstIndex == lastIndex && firstIndex > 0)
            {
                return callStackList.ElementAt(firstIndex - 1);
            }
            return null;
        }

        /// <summary>
        /// Returns null when Roslyn binds no symbol to the invocation or the bound symbol is not a
        /// method.
        /// </summary>
        private IMethodSymbol GetMethodSymbol(InvocationExpressionSyntax invocation, DebuggerBreakParseData parseData)
        {
            var symbolInfo = parseData.SemanticModel.GetSymbolInfo(invocation);
            if (symbolInfo.Symbol == null) 
            {
                return null;
            }
            return symbolInfo.Symbol as IMethodSymbol;
        }


        /// <summary>
        /// Returns early and silently when the exception, the parse data or a matching frame is
        /// missing, leaving the current targets unchanged.
        /// </summary>
        private void InitiateHudUpdate(ISolvaVexExceptionDetails exception)
        {
            if (exception == null) {
                return;
            }
            // Parse data for the current break, giving the file path, debugger line, semantic
            // model and next statement to execute.
            var debuggerBreakParseData = _debugController.GetUpdatedParseData();
            if (debuggerBreakParseData == null) {
                return;
            }
            var currFrame = FindCurrentFrame(exception.CallStack, debuggerBreakParseData);
            if (currFrame == null) {
                return;
            }
            // Property frames are matched against identifier names, and method frames against
            // invocation expressions.
            if (currFrame.IsProperty) {
                HandleExceptionInProperty(currFrame, debuggerBreakParseData);
                return;
            }
            HandleExceptionInMethod(exception, currFrame, debuggerBreakParseData);
            
        }

        /// <summary>
        /// Replaces the targets only when exactly one identifier in the next statement matches the
        /// frame's property name and declaring type. Zero matches, or several, as when the same
        /// property is read twice, leave the targets unchanged.
        /// </summary>
        private void HandleExceptionInProperty(StackTraceElement currFrame, DebuggerBreakParseData debuggerBreakParseData)
        {
            var names = debuggerBreakParseData.NextStatementToExecute.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()
                                              .ToList()
                                              .Where(name => IsCorrespondingProperty(name, currFrame.MethodOrPropertyName, debuggerBreakParseData, currFrame.MethodType))
                                              .ToList();
            if (names.Count == 1)
            {
                UpdateCurrentTargets(ImmutableHashSet.Create(CreateTarget(names.First())));
            }
        }

        /// <summary>
        /// Compares the cheap identifier text first, then requires the bound symbol to be a
        /// property. Its containing type's metadata name must equal the frame's type name once '+'
        /// nested-type separators become '.'. Example: Outer+Inner is compared as Outer.Inner.
        /// </summary>
        private bool IsCorrespondingProperty(IdentifierNameSyntax nameSyntax, string properyName, DebuggerBreakParseData parseData, string propertyTypeName)
        {
            if (nameSyntax.Identifier.Text.Equals(properyName))
            {
                var nameSymbol = parseData.SemanticModel.GetSymbolInfo(nameSyntax).Symbol;
                if (nameSymbol != null)
                {
                    var propSymbol = nameSymbol as IPropertySymbol;
                    if (propSymbol != null) {
                        return propSymbol.ContainingType.GetFullyQualifiedMetadataName().Replace('+', '.').Equals(propertyTypeName);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires the name, the declaring type (with '+' turned into '.'), the parameter count
        /// and the generic type-parameter count to all equal the frame's values; a null symbol
        /// never matches.
        /// </summary>
        private bool StackFrameMatchesMethodSymbol(IMethodSymbol symbol, StackTraceElement frame)
        {
            if (symbol == null)
            {
                return false;
            }
            if (frame.MethodOrPropertyName.Equals(symbol.Name) &&
                symbol.ContainingType.GetFullyQualifiedMetadataName().Replace('+', '.').Equals(frame.MethodType))
            {
                if ((symbol.Parameters.Length) == frame.ParametersTypes.Count())
                {
                    if (symbol.TypeParameters.Count() == frame.TypeArgumentsOfMethodCount)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the invocations in the next statement whose bound method matches the frame. If
        /// only one is kept, it is classified directly. Otherwise each one must also pass
        /// AreSameParameters, and classification happens only when exactly one survives. Example:
        /// two candidates where only one passes the parameter check means that one is highlighted;
        /// if both or neither pass, nothing changes.
        /// </summary>
        private void HandleExceptionInMethod(ISolvaVexExceptionDetails exception, StackTraceElement currFrame, DebuggerBreakParseData debuggerBreakParseData)
        {
            var candidates =
                debuggerBreakParseData.NextStatementToExecute.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>()
                                      .ToList()
                                      .Where(
                                          invocation =>
                                          currFrame.StackFrameMatchesSymbol((ISymbol)GetMethodSymbol(invocation, debuggerBreakParseData)))
                                      .ToList();
            // With a single candidate the parameter check is short-circuited, so that candidate is
            // kept without comparing parameters.
            var finalList =
                candidates.Where(
                                 i =>
                                 candidates.Count == 1 ||
                                 currFrame.AreSameParameters(GetMethodSymbol(i, debuggerBreakParseData)))
                          .ToList();
            if (finalList.Count == 1)
            {
                ClassifyOffendingExpression(
                    exception,
                    finalList.First(),
                    debuggerBreakParseData);
            }
        }

        /// <summary>
        /// Replaces the current targets with a set holding only the chosen offending expression.
        /// </summary>
        private void ClassifyOffendingExpression(ISolvaVexExceptionDetails exception, InvocationExpressionSyntax invocation, DebuggerBreakParseData debuggerBreakParseData)
        {
            var offendingExpression = GetOffendingExpression(exception, invocation, debuggerBreakParseData);
            UpdateCurrentTargets(ImmutableHashSet.Create(CreateTarget(offendingExpression)));
        }

        /// <summary>
        /// Prefers the offending expression from the analyzer's detected argument-exception cause.
        /// When no cause is found, it falls back to the analyzer's static choice for the whole
        /// invocation.
        /// </summary>
        private SyntaxNode GetOffendingExpression(ISolvaVexExceptionDetails exception, InvocationExpressionSyntax invocation, DebuggerBreakParseData debuggerBreakParseData)
        {
            var exceptionCause =_exceptionPrecognitionAnalyzer.DetectArgumentException(debuggerBreakParseData.SemanticModel, invocation, exception);
            if (exceptionCause != null)
            {
                return exceptionCause.OffendingExpression;
            }
            return ExceptionPrecognitionAnalyzer.GetOffendingExpression(invocation);
        }

        /// <summary>
        /// Name of the setting that controls whether this exception-annotation HUD is enabled.
        /// </summary>
        protected override string ShouldBeEnabledSettingName()
        {
            return "IsExceptionAnnotationEnabled";
        }

	    /// <summary>
	    /// IStartable hook; this controller does no start-up work.
	    /// </summary>
	    public void Start()
	    {
	    }

        public bool CanWaitForIdle => true;
	}
}
