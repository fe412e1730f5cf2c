/*
 * Receives debugger lifecycle and editor buffer events. InheritedExport makes each implementing
 * class a MEF export, so all controllers are discovered together.
 */
using System.ComponentModel.Composition;
using EnvDTE;

namespace DebuggerShared.Visualizer
{
    [InheritedExport]
    public interface IVisualizationController
    {
        void OnBreakStateChanged(DebuggerBreakStateData newState);

        void OnEnterDesignMode(dbgEventReason reason);
        void OnEnterRunMode(dbgEventReason reason);
        void OnBufferChanged(string filePath);
        void OnBufferChangedDelayed();
    }
}
