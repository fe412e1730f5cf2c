/*
 * When the debugger stops on an ArgumentException or a derived exception, this marks the parameter
 * of the paused method whose name equals the exception's ParamName. InitiateHudUpdate reads the
 * current exception from the interceptor and resolves its type. It then reads ParamName, fetches
 * fresh parse data from the debug controller and searches the method's parameter list. A match
 * becomes the only target. GetTextBounds narrows each target to the parameter's identifier token,
 * and the IsExceptionAnnotationEnabled setting switches the feature.
 */
using System;
using System.Collections.Immutable;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller;
using Microsoft.CodeAnalysis;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Services;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Services.Exceptions;
using System.Linq;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using log4net;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.CodeAnalysis.Text;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using ProfilingServerShared;

namespace DebuggerShared.Hud.Implementation.ArgumentExeptionHud
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ArgumentExceptionClassifierHudController : HudVisualizationControllerBase, IStartable
    {
        private readonly IExceptionInterceptor _exceptionInterceptor;

        [ImportingConstructor]
        public ArgumentExceptionClassifierHudController(OpenTextViewCollection textViewCollection,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            ArgumentExceptionTextWarningVisualization visualization, ExceptionInterceptorFactory exceptionInterceptorFactory, VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();
            }
            catch (Exception e)
            {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                
            }
        }

        protected override void InitiateHudUpdate()
        {
            var currentException = _exceptionInterceptor.GetCurrentException();

            if (currentException != null)
            {
                var exceptionTypeSymbol = Package.VisualizerShared.TypeFinder.GetTypeInfo(currentException.ExceptionFullName).Symbol;
                // IsOrDerivesFrom accepts ArgumentException itself and its subclasses, so
                // ArgumentNullException and ArgumentOutOfRangeException also pass.
                if (exceptionTypeSymbol.IsOrDerivesFrom(typeof(ArgumentException)))
                {
                    var exceptionValue = currentException.ExceptionValue;
                    var paramNameValue = exceptionValue.GetMemberForComparison("ParamName");
                    // When ParamName is missing on the runtime value as read, the value is cast to
                    // ArgumentException and the member is read again through that type.
                    if (paramNameValue is MissingDataValue)
                    {
                        paramNameValue = exceptionValue.CastTo(typeof (ArgumentException).FullName).GetMemberForComparison("ParamName");
                    }
                    
                    var debuggerBreakParseData = _debugController.GetUpdatedParseData();

                    if (debuggerBreakParseData != null)
                    {
                        // Only ordinary method declarations are handled. Constructors, accessors
                        // and other code contexts produce no target.
                        var methodDeclarationSyntax = debuggerBreakParseData.DebuggedCodeContext as MethodDeclarationSyntax;
                        if (methodDeclarationSyntax != null)
                        {
                            BaseMethodDeclarationSyntax declaringMethod = methodDeclarationSyntax;
                            // The first parameter whose identifier equals the primitive ParamName
                            // value wins. For example, ParamName "count" thrown inside Foo(int
                            // count) selects that parameter. If ParamName is null or matches no
                            // parameter, no target is set.
                            var argumentSyntax =
                                declaringMethod.ParameterList.DescendantNodes().OfType<ParameterSyntax>().FirstOrDefault(param => param.Identifier.Value.Equals(paramNameValue.PrimitiveValue));

                            if (argumentSyntax != null)
                            {
                                UpdateCurrentTargets(ImmutableHashSet.Create(CreateTarget(argumentSyntax)));
                            }
                        }
                    }
                }
            }
        }

        protected override TextSpan GetTextBounds(SyntaxNodeOrToken n)
        {
            // The cast holds because InitiateHudUpdate creates targets only from ParameterSyntax
            // nodes. The returned span covers just the parameter name, not its type or default
            // value.
            var argumentSyntax = (ParameterSyntax)n.AsNode();
            return argumentSyntax.Identifier.Span;
        }

        protected override string ShouldBeEnabledSettingName()
        {
            return "IsExceptionAnnotationEnabled";
        }

        #region Implementation of IStartable

        public void Start()
        {
        }

        public bool CanWaitForIdle
        {
            get { return true; }
        }

        #endregion
    }
}
