/*
 * Opens a Visual Studio debugger visualizer, chosen by numeric id, for one debug property.
 * DataTipWindowBase.DebugVisualizerOpen is raised while the visualizer is shown and reset in a
 * finally block, so an exception cannot leave it set. Afterwards the break state data is rebuilt
 * without a state-change notification.
 */
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.DebugVisualizers;
using DebuggerShared.UI;

namespace DebuggerShared.Visualizer
{
    public class VSDebugVisualizer : DebuggerVisualization
    {
        /// <summary>
        /// Identifies which visualizer to open; it is passed to ShowVisualizer together with the
        /// property.
        /// </summary>
        private readonly uint _id;
        private readonly DEBUG_PROPERTY_INFO _objectToVisualize;

        public VSDebugVisualizer(uint id, string name, DEBUG_PROPERTY_INFO objectToVisualize) 
            : base(name)
        {
            _id = id;
            _objectToVisualize = objectToVisualize;
        }

        public override void ShowVisualization()
        {
            IDebuggerInternalAdapter debuggerInternal = VisualStudioServices.DebuggerInternal;
            try
            {
                DataTipWindowBase.DebugVisualizerOpen = true;
                debuggerInternal.ShowVisualizer(new[] { _objectToVisualize }, _id);
            }
            finally
            {
                DataTipWindowBase.DebugVisualizerOpen = false;
            }
            VisualizerShared.DebugController.RecreateBreakStateData(notifyStateChanged: false);
        }
    }
}
