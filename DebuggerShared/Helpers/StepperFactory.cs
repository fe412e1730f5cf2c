/*
 * MEF exports one shared factory. The factory receives the DebugController through its importing
 * constructor and passes it to each Stepper it creates, so steppers can be made on demand outside
 * composition.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Helpers
{
	[PartCreationPolicy( CreationPolicy.Shared )]
	[Export]
	public class StepperFactory
	{
		private readonly DebugController _debugController;

		[ImportingConstructor]
		public StepperFactory( DebugController debugController )
		{
			try
			{
				_debugController = debugController;
			}
			catch(System.Exception ex)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Error in MEF ctor" , ex );
			}
		}

		public Stepper Create()
		{
			return new Stepper( _debugController );
		}
	}
}
