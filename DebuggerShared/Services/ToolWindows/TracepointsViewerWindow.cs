/*
 * Declares the tool window pane that hosts a TracepointsControl. TracepointsManager fetches it
 * through ToolWindowFactory when the first tracepoint message arrives and then sets the control's
 * DataContext.
 */
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using DebuggerShared.Visualizer.Exceptions;
using System.ComponentModel.Design;
using System;
using System.Windows.Controls;
using Microsoft.VisualStudio;
using DebuggerShared.Visualizer.Tracepoints;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Versioning;

namespace DebuggerShared.Services.ToolWindows
{
    [Guid("E9D63F03-658B-4034-A83E-8EC31E490B64")]
    public class TracepointsViewerWindow : BaseToolWindow<TracepointsControl>
    {
	    public TracepointsViewerWindow() : base("Tracepoints")
	    {
	    }
    }
}
