using JetBrains.Annotations;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Windows.Input;
using SolvaVex.Infrastructure.Common.UI.Utils;
using DebuggerShared.Services;

namespace DebuggerShared.Extension_Methods
{
	public static class IVsTextManagerExtensions
	{
		/// <returns>Active code view if user currently has focus on a code view, otherwise last path code view they changed.
		/// Returns null if they never focused on a code view</returns>
		public static IVsTextView GetLastActiveCodeView(this IVsTextManager2 manager)
		{
			return GetCodeView(manager, 0);
		}

		/// <returns>Active code view if user currently has focus on a code view, otherwise last path code view they changed.
		/// Returns null if they never focused on a code view</returns>
		public static IVsTextView GetActiveCodeView(this IVsTextManager2 manager)
		{
			return GetCodeView(manager, 1);
		}

		/// <returns>Active code view if user currently has focus on a code view, otherwise last path code view they changed.
		/// Returns null if they never focused on a code view</returns>
		private static IVsTextView GetCodeView(IVsTextManager2 manager, int isMustHaveFocus)
		{
			return manager.GetActiveView2(isMustHaveFocus, null, (uint)_VIEWFRAMETYPE.vftCodeWindow, out var view) == VSConstants.S_OK ? view : null;
		}

		[CanBeNull]
		public static IVsTextView GetActiveView(this IVsTextManager2 manager)
		{
			const int isMustHaveFocus = 1;
			return manager.GetActiveView2(isMustHaveFocus, null, (uint)_VIEWFRAMETYPE.vftAny, out var view) == VSConstants.S_OK ? view : null;
		}

		/// <returns>Code view under cursor position, or null if mouse not currently over a C# code view.</returns>
		public static IVsTextView GetCodeViewDirectlyUnderMouseCursor()
		{
			var wpfTextView = Mouse.DirectlyOver.TryFindParent<IWpfTextView>();
			if (wpfTextView == null)
				return null;

			var vsTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(wpfTextView);
			if (vsTextView.GetContentType() != "CSharp")
				return null;

			return vsTextView;
		}

		public static IVsTextBuffer GetActiveBuffer()
		{
			var view = VisualStudioServices.VsTextManager.GetActiveView();
			if (view == null)
				return null;

			view.GetBuffer(out var buffer);
			return (IVsTextBuffer) buffer;
		}
	}
}
