/*
 * Decides which foreach statements get a Foresee annotation at a debugger break. From the parsed
 * break data it picks the foreach statements that contain the debugger location and whose loop has
 * already started, and it limits each annotation's anchor to the loop header. The base controller
 * uses the setting name to switch the feature on or off, and uses ForeseeVisualization to draw it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ForEach;
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Identifier.Foresee
{
    /// <summary>
    /// A single shared instance serves all importers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ForeseeHudController : InterLineHudVisualizationController
    {
        [ImportingConstructor]
        public ForeseeHudController(OpenTextViewCollection openTextViewCollection,
                                    DebugController debugController,
                                    DelayedDispatcherActionRunner delayedActionRunner,
                                    ForeseeVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization,visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            // The query is deferred, so containment and LoopHasStarted are checked when the base
            // enumerates it; a loop that has not started yet gets no annotation.
            var i = from s in parseData.GetDebuggerLocationContainedNodes<ForEachStatementSyntax>()
                    where ForeachStatementData.LoopHasStarted(s, parseData.DebuggerLocation)
                    select s.ToSyntaxNodeOrToken();

            return i;
        }

        protected override string ShouldBeEnabledSettingName()
        {
            return "IsForEachVisualizationEnabled";
        }

        protected override TextSpan GetTextBounds(SyntaxNodeOrToken n)
        {
            var foreachStatement = n.AsNode<ForEachStatementSyntax>();
            // For foreach (var x in xs) { ... } the span runs from the foreach keyword through the
            // closing parenthesis, so it covers only the header and never the body.
            return TextSpan.FromBounds(foreachStatement.ForEachKeyword.SpanStart, foreachStatement.CloseParenToken.Span.End);
        }


    }
}
