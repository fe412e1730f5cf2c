/*
 * Event data for a caret move: the new debugger position plus the view it happened in, given both
 * as IVsTextView and as editor ITextView.
 */
using System;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.ContextActions
{
	/// <summary>
	///     contains the location of the caret
	/// </summary>
	public class CaretPositionEventArgs : EventArgs
	{
		public DebuggerPosition NewPosition { get; private set; }

		public IVsTextView View { get; private set; }

	    public ITextView TextView { get; set; }

		public CaretPositionEventArgs(DebuggerPosition newLocation, IVsTextView view, ITextView textView)
		{
			View = view;
		    TextView = textView;
			NewPosition = newLocation;
		}
	}
}
