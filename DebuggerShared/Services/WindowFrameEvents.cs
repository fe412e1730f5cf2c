/*
 * Raises OnFrameDisappear when a tool window frame is hidden. The public class owns a private
 * dispatcher. The dispatcher registers itself with the frame for notifications when it is
 * constructed and unregisters when it is disposed. Of those notifications, only hiding (OnShow
 * with zero) reaches the parent's event, with the frame as sender; moving, resizing and docking
 * changes are acknowledged and ignored.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using JetBrains.Annotations;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Services
{
	public class WindowFrameEvents : IDisposable
	{
		private readonly WIndowFrameEventsDispatcher _dispatcher;

		public WindowFrameEvents([NotNull] IVsWindowFrame2 frame)
		{
			_dispatcher = new WIndowFrameEventsDispatcher(this, frame);
		}
		public event System.EventHandler OnFrameDisappear;

		public void Dispose()
		{
			_dispatcher.Dispose();
		}

		private class WIndowFrameEventsDispatcher : IDisposable, IVsWindowFrameNotify
		{
			private readonly IVsWindowFrame2 _frame;
			private readonly uint _cookie;
			private WindowFrameEvents _parent;

			public WIndowFrameEventsDispatcher([NotNull] WindowFrameEvents parent, [NotNull] IVsWindowFrame2 frame)
			{
				if (parent == null)
				{
					throw new ArgumentNullException("parent");
				}
				if (frame == null)
				{
					throw new ArgumentNullException("frame");
				}

				_parent = parent;
				_frame = frame;
				// The cookie returned here identifies this registration, and Dispose needs it to
				// remove the registration again.
				_frame.Advise(this, out _cookie);
			}

			public void Dispose()
			{
				_frame.Unadvise(_cookie);
			}

			public int OnShow(int fShow)
			{
				try
				{
					// Zero means the frame is being hidden; any other show state falls through and
					// still returns S_OK.
					if (fShow == 0)
					{
						// Handler exceptions are logged here so they never reach the shell; the
						// outer catch only logs, without showing the notification UI.
						try
						{
							if (_parent.OnFrameDisappear != null)
							{
								_parent.OnFrameDisappear(_frame, null);
							}
						}
						catch (Exception exception)
						{
							ErrorNotificationLogger.LogException(exception);
						}
						return VSConstants.S_OK;
					}
				}
				catch (Exception exception)
				{
					ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
				}
				return VSConstants.S_OK;
			}

			public int OnMove()
			{
				return VSConstants.S_OK;
			}

			public int OnSize()
			{
				return VSConstants.S_OK;
			}

			public int OnDockableChange(int fDockable)
			{
				return VSConstants.S_OK;
			}
		}
	}
}
