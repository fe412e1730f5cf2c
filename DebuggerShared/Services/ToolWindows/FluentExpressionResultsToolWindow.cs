/*
 * Tool window pane that hosts a FluentExpressionResultsView and also receives its own frame
 * notifications through IVsWindowFrameNotify3. Every notification returns S_OK and is otherwise
 * ignored, except OnClose, which raises OnHide so subscribers learn that the window was closed.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using DebuggerShared.Visualizer.Exceptions;
using System.ComponentModel.Design;
using System.Windows.Controls;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.VisualStudio;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Versioning;
using DebuggerShared.Services;

namespace DebuggerShared.Services.ToolWindows
{
	[Guid("751B886F-35B4-4F6A-855F-E0FB1D7E1FB2")]
	public class FluentExpressionResultsToolWindow : BaseToolWindow<FluentExpressionResultsView>, IVsWindowFrameNotify3
	{
		/// <summary>
		/// Raised only from OnClose. It stays null until something subscribes, which is why the
		/// invoke is null-conditional.
		/// </summary>
		public event EventHandler OnHide;
		public FluentExpressionResultsToolWindow() : base("LINQ Analysis")
		{
		}
		int IVsWindowFrameNotify3.OnShow(int fShow)
		{
			return VSConstants.S_OK;
		}

		int IVsWindowFrameNotify3.OnMove(int x, int y, int w, int h)
		{
			return VSConstants.S_OK;
		}

		int IVsWindowFrameNotify3.OnSize(int x, int y, int w, int h)
		{
			return VSConstants.S_OK;
		}

		int IVsWindowFrameNotify3.OnDockableChange(int fDockable, int x, int y, int w, int h)
		{
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Returns S_OK without touching pgrfSaveOptions, so the shell's close choice stands.
		/// </summary>
		int IVsWindowFrameNotify3.OnClose(ref uint pgrfSaveOptions)
		{
			OnHide?.Invoke(this,global::System.EventArgs.Empty);
			return VSConstants.S_OK;
		}
	}
}
