/*
 * Chooses the node above which the setter-breakpoint hit annotation appears. Nodes are produced
 * only when SetterBreakpointHitHandler reports a current setter hit and the parse data finds nodes
 * at the debugger location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.SetterBreakpointHit
{
    [Export(typeof(SetterBreakpointHudController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SetterBreakpointHudController : InterLineHudVisualizationController
    {
        private readonly SetterBreakpointHitHandler _setterBreakpointHitHandler;

        [ImportingConstructor]
        public SetterBreakpointHudController(OpenTextViewCollection openTextViewCollection,
            SetterBreakpointHitHandler setterBreakpointHitHandler,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,SetterBreakpointHitVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _setterBreakpointHitHandler = setterBreakpointHitHandler;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        
        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(Visualizer.DebuggerBreakParseData parseData)
        {
            // Any is checked first so that Last below has an element.
            if (this._setterBreakpointHitHandler.GetSetterBreakpointJustHitAdditionalData() != null &&
                parseData.GetDebuggerLocationContainedNodes<SyntaxNode>().Any())
            {
                // The last of the nodes containing the debugger location is taken as the setter.
                var setter = parseData.GetDebuggerLocationContainedNodes<SyntaxNode>().Last();
                    // The nearest enclosing property declaration, or null when the node lies
                    // outside one.
                    var property =
                    setter.Ancestors().OfType<Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax>()
                        .FirstOrDefault();
                if (property != null)
                {
                    // The first node in document order, starting with the property itself, whose
                    // debugger line equals the break line; for a property written on one line,
                    // that is the property declaration.
                    yield return
                        property.DescendantNodesAndSelf().First(
                            n => n.SyntaxTree.GetDebuggerPosition(n.SpanStart).Line == parseData.DebuggerLocation.Line);
                }
                else
                {
                // Outside any property, the node at the location is used as it is.
                yield return setter;
                }
            }
        }
    }
}
