/*
 * Narrows the simple HUD controller so that a subclass only chooses which syntax nodes and tokens
 * get an inter-line panel, given the parse data of the current break. Everything else comes from
 * the base class.
 */
using System.Collections.Generic;
using DebuggerShared.Visualizer;
using SafeDebuggerShared.Visualizer.Controller;
using Microsoft.VisualStudio.Text.Utilities;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.InterLine
{
public abstract class InterLineHudVisualizationController : SimpleHudVisualizationController
{
    protected abstract IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData);

    protected InterLineHudVisualizationController(
        OpenTextViewCollection openTextViewCollection,
        DebugController debugController,
        DelayedDispatcherActionRunner delayedActionRunner,
        InterlineVisualization visualization, 
        IVisualizationCoordinator visualizationCoordinator)
        : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinator)
    {
    }

    /// <summary>
    /// Sealed, so subclasses must go through GetNodesImpl, which receives the parse data unchanged.
    /// </summary>
    protected sealed override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
    {
        return GetNodesImpl(parseData);
    }
}

}
