/*
 * Base for visualizations drawn through a DrawingMechanism that the instance owns; disposing the
 * visualization disposes that mechanism, so overrides should call the base Dispose.
 */
namespace DebuggerShared.Visualizer
{
    public abstract class DrawnVisualization
    {
        private readonly DrawingMechanism _drawingMechanism;
        protected DrawingMechanism Drawer { get { return _drawingMechanism; } }

        protected DrawnVisualization(DrawingMechanism drawingMechanism)
        {
            _drawingMechanism = drawingMechanism;
        }

        public virtual void Dispose()
        {
            _drawingMechanism.Dispose();
        }
    }
}
