/*
 * Turns an asynchronous step-over into a blocking call. It subscribes to the debugger events
 * before starting the step, so a fast break is not missed. It then waits on an AutoResetEvent that
 * is set when the debugger breaks again or returns to design mode. Handlers are removed in
 * finally, so no call leaves them attached.
 */
using System;
using System.Threading;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using SafeDebuggerShared.Services;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Helpers
{
	public class Stepper
	{
		private readonly DebugController _debugController;
		private readonly AutoResetEvent _stepIsOverEvent = new AutoResetEvent( false );
		public event EventHandler StepOverCompletedSuccessfully = delegate { };

		public Stepper( DebugController debugController )
		{
			_debugController = debugController;
		}

		public void StepOverSynchronous()
		{
			try
			{
				VisualStudioEvents.DebuggerEnterBreakMode += OnStepOverCompleted;
				VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
				DoStepOver();
				// After 15 s without a signal, the timeout is only logged and the method returns
				// normally.
				if(!_stepIsOverEvent.WaitOne( TimeSpan.FromSeconds( 15 ) ))
				{
					ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Timed out while waiting for Step Over to finish." );
				}
			}
			finally
			{
				VisualStudioEvents.DebuggerEnterBreakMode -= OnStepOverCompleted;
				VisualStudioEvents.DebuggerModeChanged -= OnDebuggerModeChanged;
			}
		}

		private void OnDebuggerModeChanged( object sender, DebugModeChangedEventArgs e )
		{
			if(VisualStudioServices.DteDebugger.CurrentMode == EnvDTE.dbgDebugMode.dbgDesignMode)
			{
				_stepIsOverEvent.Set();
			}
		}

		private void DoStepOver()
		{
			_debugController.StepOver();
		}

		private void OnStepOverCompleted( object sender, EventArgs e )
		{
			try
			{
				// The finally sets the event even if a subscriber throws, so the waiting thread is
				// always released.
				StepOverCompletedSuccessfully(this, EventArgs.Empty);
			}
			finally
			{
				_stepIsOverEvent.Set();
			}
		}
	}
}
