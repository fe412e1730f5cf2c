/*
 * Declares the tool window pane that hosts a ForEachControl and passes "Foresee" to the base
 * constructor. ToolWindowFactory maps ForEachControl to this type, and the Guid attribute
 * identifies the pane to the shell.
 */
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using DebuggerShared.Visualizer.Exceptions;
using System.ComponentModel.Design;
using System;
using System.Windows.Controls;
using DebuggerShared.Visualizer.ForEach.Control;
using Microsoft.VisualStudio;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Versioning;

namespace DebuggerShared.Services.ToolWindows
{
    [Guid("C6C80534-5F54-46F3-BD5B-369B6F80BC8E")]
    public class ForEachToolWindow : BaseToolWindow<ForEachControl>
    {
	    public ForEachToolWindow() : base("Foresee")
	    {
	    }
    }
}
