/*
 * Sets up coordination from the full set of visualization controllers.
 */
using System.Collections.Generic;

namespace DebuggerShared.Visualizer.Suspendables
{
    public interface IVisualizationCoordinatorInitializer
    {
        void Initialize(IEnumerable<IVisualizationController> visualizationControllerCollection);
    }
}
