/*
 * Chooses where parameter annotations appear while the debugger is stopped: the parameters of each
 * BaseMethodDeclarationSyntax that GetDebuggerLocationContainedNodes returns for the break. The
 * base InterLineHudVisualizationController takes the nodes from GetNodesImpl, each box's span from
 * GetTextBounds, and its on/off switch from the setting named by ShouldBeEnabledSettingName. The
 * part is shared, so one instance serves every view.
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
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Identifier.Parameter
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ParameterHudController : InterLineHudVisualizationController
    {
        [ImportingConstructor]
        public ParameterHudController(OpenTextViewCollection openTextViewCollection,
                                      DebugController debugController,
                                      DelayedDispatcherActionRunner delayedActionRunner,
                                      ParameterVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
        }

        /// <summary>
        /// Flattens methods into their parameters: a method with (int a, string b) yields two
        /// nodes, and a parameterless one yields none.
        /// </summary>
        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            return from m in parseData.GetDebuggerLocationContainedNodes<BaseMethodDeclarationSyntax>()
                   from p in m.ParameterList.Parameters
                   select p.ToSyntaxNodeOrToken();
        }

        protected override string ShouldBeEnabledSettingName()
        {
            return "IsParameterAnnotationVisualizationEnabled";
        }

        /// <summary>
        /// The box is anchored to the parameter's name only, not its type or default value; for
        /// "int count = 0" the span covers just "count".
        /// </summary>
        protected override TextSpan GetTextBounds(SyntaxNodeOrToken n)
        {
            return n.AsNode<ParameterSyntax>().Identifier.Span;
        }
    }
}
