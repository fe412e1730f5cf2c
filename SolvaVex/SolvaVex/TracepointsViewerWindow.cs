/*
 * Tool window pane that hosts a TracepointsControl with the caption Tracepoints; ToolWindowFactory
 * maps that control type to this class, so requests for it resolve here.
 */
using System;
using System.Windows.Controls;
using DebuggerShared;
using Microsoft.VisualStudio.Shell.Interop;

namespace SolvaVex
{
    using System.Runtime.InteropServices;
    using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
    using Microsoft.VisualStudio.Shell;

    [Guid("E9D63F03-658B-4034-A83E-8EC31E490B64")]
    public class TracepointsViewerWindow : BaseToolWindow<TracepointsControl>
    {
        public TracepointsViewerWindow() : base("Tracepoints")
        {
        }
    }
}
