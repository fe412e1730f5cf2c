/*
 * Decides where the exception annotation sits when the debugger breaks while an exception is
 * current. The base InterLineHudVisualizationController gets its targets through GetNodesImpl. The
 * result is the node at the debugger position, or the enclosing catch clause when the break is
 * inside a catch and the throwing frame lies on another line of the same file. The controller is
 * one shared MEF part, exported both as itself and as IExceptionHudAware. It passes the base
 * HudUpdated event on as ExceptionHudUpdated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;
using Expression = System.Linq.Expressions.Expression;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.PostException
{
    [Export(typeof(IExceptionHudAware))]
    [Export(typeof(PostExceptionHudController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PostExceptionHudController : InterLineHudVisualizationController, IExceptionHudAware
    {
        private readonly IExceptionInterceptor _exceptionInterceptor;

        [ImportingConstructor]
        public PostExceptionHudController(OpenTextViewCollection openTextViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, PostExceptionVisualization visualization, ExceptionInterceptorFactory exceptionInterceptorFactory, VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();
                // Forwards each base HudUpdated as ExceptionHudUpdated, with this controller as
                // sender and empty event args.
                HudUpdated += (_, __) => ExceptionHudUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }


        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(Visualizer.DebuggerBreakParseData parseData)
        {
            var ex = _exceptionInterceptor.GetCurrentException();
            if (ex != null)
            {
                // A zero-width span at the debugger position; with getInnermostNodeForTie false,
                // FindNode returns the outermost node when several share that span.
                var nodeAtCurrentLocation = parseData.SyntaxTree.GetRoot().FindNode(new Microsoft.CodeAnalysis.Text.TextSpan(parseData.DebuggerPostion, 0),
                    getInnermostNodeForTie: false);
                var debugNode = nodeAtCurrentLocation;
                if (nodeAtCurrentLocation != null)
                {
                    var catchClauseNode = parseData.GetDebuggerLocationContainedNodes<CatchClauseSyntax>().FirstOrDefault();
                    if (catchClauseNode != null)
                    {
                        // The first call-stack frame that has a source file is taken as the place
                        // where the exception arose.
                        var capturingFrame = ex.CallStack.FirstOrDefault(c => c.HasSourceFile);

                        if (capturingFrame != null && capturingFrame.SourceFile.IsSameFileName(nodeAtCurrentLocation.SyntaxTree.FilePath) && capturingFrame.LineNumber != nodeAtCurrentLocation.GetStartLocation().Line)
                        {
                            debugNode = catchClauseNode;
                        }
                    }

                
                    return debugNode.ToSyntaxNodeOrToken().Yield();
                }
            }

            // With no current exception, or no node found, there are no targets.
            return Enumerable.Empty<SyntaxNodeOrToken>();
        }

        protected override string ShouldBeEnabledSettingName()
        {
            return "IsExceptionAnnotationEnabled";
        }

        public event EventHandler ExceptionHudUpdated;

        public bool IsShowingExceptionOverNode(SyntaxNode syntaxNode)
        {
            return Targets.Any();
        }
    }
}
