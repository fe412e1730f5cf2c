/*
 * Exported as one shared MEF part; Show gets the tool window hosting TracepointsControl from
 * ToolWindowFactory and displays its frame.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services.ToolWindows;
using DebuggerShared.Visualizer.ContextActions;
using EnvDTE90a;

namespace DebuggerShared.Visualizer.Tracepoints
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [InheritedExport]
    public class TracepointsVisualizerEngine
    {
        public void Show()
        {
            var toolWindow = ToolWindowFactory.GetToolWindow<TracepointsControl>();
            toolWindow.WindowFrame.Show();
        }
    }
}
