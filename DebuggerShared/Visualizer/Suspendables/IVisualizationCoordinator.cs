using System;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.Suspendables
{
    /// <summary>
    /// Allows any component to check wether another component can be activated by referring
    /// only to its visualization type (e.g. IIfStatementVisualizationController) and shared
    /// visualization state (e.g. an expression tree). 
    /// </summary>
    public interface IVisualizationCoordinator
    {
        bool CanVisualize(Type visualizationType, SyntaxNode nodeToVisualize);
        IDisposable MarkAsVisualized(Type visualizationType, SyntaxNode nodeToVisualize);
    }
}
