/*
 * Lets callers pass a controller instance instead of a Type: each overload checks both arguments
 * for null, then forwards the controller's GetType() with the node to the coordinator.
 */
using System;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.Suspendables
{
    public static class VisualizationCoordinatorExtensions
    {
        public static bool CanVisualize(
                this IVisualizationCoordinator visualizationCoordinator,
                IVisualizationController visualizationController,
                SyntaxNode nodeToVisualize)
        {
            if (visualizationCoordinator == null) { throw new ArgumentNullException("visualizationCoordinator"); }
            if (visualizationController == null) { throw new ArgumentNullException("visualizationController"); }

            // GetType() gives the runtime class, so the concrete controller class, not the
            // interface it implements, is the key the coordinator sees.
            return visualizationCoordinator.CanVisualize(visualizationController.GetType(), nodeToVisualize);
        }

        public static IDisposable MarkAsVisualized(
            this IVisualizationCoordinator visualizationCoordinator,
            IVisualizationController visualizationController,
            SyntaxNode nodeToVisualize)
        {
            if (visualizationCoordinator == null) { throw new ArgumentNullException("visualizationCoordinator"); }
            if (visualizationController == null) { throw new ArgumentNullException("visualizationController"); }

            // The IDisposable comes straight from the coordinator, and disposing it is how the
            // caller ends the mark.
            return visualizationCoordinator.MarkAsVisualized(visualizationController.GetType(), nodeToVisualize);
        }
    }
}
