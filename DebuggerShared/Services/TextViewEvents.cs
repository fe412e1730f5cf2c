/*
 * Turns a code view's scroll and focus notifications into OnScrolled and OnSetFocus events. A
 * private dispatcher connects to the view's event connection point and passes the raw callbacks to
 * the parent's handlers. Those handlers translate scroll positions into source line numbers and
 * raise the events with a null sender. Dispose clears all subscribers and disconnects the
 * dispatcher.
 */
using System;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using ErrorNotificationLogger = DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger;
using TextViewScrollEventArgs = DebuggerShared.Services.EventArgs.TextViewScrollEventArgs;
using TextViewEventArgs = DebuggerShared.Services.EventArgs.TextViewEventArgs;
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Services
{
	public class TextViewEvents : IDisposable
	{
		private readonly IVsTextView _view;
		private TextViewEventsDispatcher _textViewDispatcher;

		public TextViewEvents(IVsTextView view)
		{
			_view = view;

			_textViewDispatcher = new TextViewEventsDispatcher(this, view);
		}

		public event EventHandler<TextViewScrollEventArgs> OnScrolled
		{
			add
			{
				// Creates the dispatcher if none exists, so that a subscription always has a
				// connection delivering callbacks.
				if (_textViewDispatcher == null)
				{
					_textViewDispatcher = new TextViewEventsDispatcher(this, _view);
				}
				_onScrolled += value;
			}
			remove
			{
				_onScrolled -= value;
			}
		}

		private event EventHandler<TextViewScrollEventArgs> _onScrolled;

		public event EventHandler<TextViewEventArgs> OnSetFocus
		{
			add
			{
				if (_textViewDispatcher == null)
				{
					_textViewDispatcher = new TextViewEventsDispatcher(this, _view);
				}
				_onSetFocus += value;
			}
			remove
			{
				_onSetFocus -= value;
			}
		}

		private event EventHandler<TextViewEventArgs> _onSetFocus;

		private void OnTextViewEvents_OnChangeScrollInfo(IVsTextView pView, int totalUnits, int firstUnit, int iVisibleUnits)
		{
			// Skips the layer lookups entirely when nobody is subscribed.
			if (_onScrolled != null)
			{
				try
				{
					// Scrolling was changed, fire event
					var lastActive = VisualStudioServices.VsTextManager.GetLastActiveCodeView();
					// Lines are mapped through the buffer of the last active code view; if there
					// is none, no event is raised.
					if (lastActive != null)
					{
						var lastActiveTextLayer = (IVsTextLayer)lastActive.GetBuffer();
						// Clamping keeps the end index inside the view: with firstUnit 10, 30
						// visible and 100 total, lastIndex is 40, but with 35 total it becomes 35.
						var lastIndex = Math.Min(firstUnit + iVisibleUnits, totalUnits);
						var topLayer = pView.GetTopLayer();
						int c;
						int firstOriginalLine;
						// Both indexes are translated from the view's top layer to the underlying
						// buffer layer at column 0; the column output in c is discarded.
						topLayer.LocalLineIndexToDeeperLayer(lastActiveTextLayer, firstUnit, 0, out firstOriginalLine, out c);
						int lastOriginalLine;
						topLayer.LocalLineIndexToDeeperLayer(lastActiveTextLayer, lastIndex, 0, out lastOriginalLine, out c);
						_onScrolled(null, new TextViewScrollEventArgs(pView, firstOriginalLine + 1, lastOriginalLine));
					}
				}
				catch (Exception exception)
				{
					ErrorNotificationLogger.LogException(exception);
				}
			}
		}

		private void OnTextViewEvents_OnSetFocus(IVsTextView pView)
		{
			if (_onSetFocus != null)
			{
				try
				{
					_onSetFocus(null, new TextViewEventArgs(pView));
				}
				catch (Exception exception)
				{
					ErrorNotificationLogger.LogException(exception);
				}
			}
		}

		public void Dispose()
		{
			// With both events cleared, any callback that still arrives finds no subscribers and
			// does nothing.
			_onScrolled = null;
			_onSetFocus = null;
			DisposeIfNotNull(_textViewDispatcher);
		}

		private static void DisposeIfNotNull(IDisposable disposable)
		{
			if (disposable != null)
				disposable.Dispose();
		}

		private class TextViewEventsDispatcher : IVsTextViewEvents, IDisposable
		{
			private readonly uint _connectionCookie;
			private readonly IConnectionPoint _connectionPoint;
			private readonly TextViewEvents _parent;
			/// <summary>
			/// Guards Dispose so that repeated calls unadvise only once.
			/// </summary>
			private bool _isDisposed;

			public TextViewEventsDispatcher(TextViewEvents parent, IVsTextView view)
			{
				_parent = parent;

				if (view == null)
				{
					throw new ArgumentNullException("view");
				}

				_connectionPoint = ConnectionPointHelper.GetConnectionPoint(view, typeof(IVsTextViewEvents).GUID);
				_connectionPoint.Advise(this, out _connectionCookie);
			}

			public void Dispose()
			{
				if (!_isDisposed)
				{
					UnadviseFromTextView();
					_isDisposed = true;
				}
			}

			/// <summary>
			/// Caret, kill-focus and buffer callbacks are required by the interface but do nothing.
			/// </summary>
			public void OnChangeCaretLine(IVsTextView pView, int iNewLine, int iOldLine) { }

			/// <summary>
			/// This event gets raised whenever the text view is scrolled.
			/// </summary>
			public void OnChangeScrollInfo(IVsTextView pView, int iBar, int iMinUnit, int iMaxUnits, int iVisibleUnits, int iFirstVisibleUnit)
			{
				try
				{
					// Scroll info is forwarded only for the vertical scroll bar (SB_VERT), without
					// the minimum unit; the maximum units act as the total line count.
					if (iBar != 1) return;
					_parent.OnTextViewEvents_OnChangeScrollInfo(pView, iMaxUnits, iFirstVisibleUnit, iVisibleUnits);
				}
				catch (Exception exception)
				{
					// Anything the parent lets escape is logged without UI so the exception never
					// propagates back to the view.
					ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
				}
			}

			public void OnKillFocus(IVsTextView pView) { }
			public void OnSetBuffer(IVsTextView pView, IVsTextLines pBuffer) { }

			public void OnSetFocus(IVsTextView pView)
			{
				try
				{
					_parent.OnTextViewEvents_OnSetFocus(pView);
				}
				catch (Exception exception)
				{
					ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
				}
			}

			private void UnadviseFromTextView()
			{
				if (_connectionPoint != null) _connectionPoint.Unadvise(_connectionCookie);
			}
		}
	}
}
