/*
 * Context command that, for a debugger value, opens the show-all-instances view for the value's
 * concrete type through the injected ShowAllInstancesService. Its use is reported under the
 * FeatureShowAllInstances telemetry action.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.DumpHeapVisualizer;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowAllInstancesContextCommand : ContextCommand
    {
        [ImportingConstructor]
        public ShowAllInstancesContextCommand(ShowAllInstancesService showAllInstancesService)
        {
            try
            {
                _showAllInstancesService = showAllInstancesService;
            }
            catch ( System.Exception ex )
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Error in MEF ctor" , ex );
            }
        }

	    public override TelemetryAction GetTelemetryAction( ExpressionTextAndValue context )
	    {
		    return TelemetryAction.FeatureShowAllInstances;
	    }

	    protected override bool CanExecuteImpl( ExpressionTextAndValue context )
        {
            // Unavailable for values shown in an exception message context, and for any type the
            // service says it cannot show.
            return context.SolvaVexContext != SolvaVexContext.ExceptionMessage && _showAllInstancesService.CanShowAllInstances( context.Value.GetConcreteType() );
        }

        protected override void ExecuteImpl( ExpressionTextAndValue context )
        {
            // The type is passed in its C# error-message display form, which includes the
            // namespace, with null as the second argument.
            string typeNameWithNamespace = context.Value.GetConcreteType().ToDisplayString( Microsoft.CodeAnalysis.SymbolDisplayFormat.CSharpErrorMessageFormat );
            _showAllInstancesService.Show( typeNameWithNamespace , null );
        }

        private readonly ShowAllInstancesService _showAllInstancesService;
    }
}
