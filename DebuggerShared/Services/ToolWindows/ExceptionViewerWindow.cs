/*
 * Declares the tool window pane that hosts an ExceptionsControl. ToolWindowFactory maps
 * ExceptionsControl to this type, so a request for that content type finds or creates this pane.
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
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Versioning;

namespace DebuggerShared.Services.ToolWindows
{
    /// <summary>
    /// The Guid attribute gives this pane type its identity with the Visual Studio shell.
    /// </summary>
    [Guid("B67AB8FF-B494-4592-BF21-EA42BC3E5F43")]
    public class ExceptionViewerWindow: BaseToolWindow<ExceptionsControl>
    {
	    public ExceptionViewerWindow() : base("Exceptions")
	    {
	    }
    }
}
