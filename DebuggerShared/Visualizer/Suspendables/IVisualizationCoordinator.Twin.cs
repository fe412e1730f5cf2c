/*
 * Checks whether a visualization type may handle a syntax node, and marks the node, returning an
 * IDisposable handle.
 */
using System;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.Suspendables
{
    public interface IVisualizationCoordinator
    {
        bool CanVisualize(Type visualizationType, SyntaxNode nodeToVisualize);

        IDisposable MarkAsVisualized(Type visualizationType, SyntaxNode nodeToVisualize);
    }
}
