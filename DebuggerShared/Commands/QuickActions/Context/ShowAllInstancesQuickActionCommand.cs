/*
 * Quick-action command for the type of the symbol under the caret. It asks ShowAllInstancesService
 * whether instances of that type can be shown, then opens the service's view with the type's C#
 * display name. Both dependencies come from MEF through the importing constructor.
 */
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions;
using DebuggerShared.Visualizer.DumpHeapVisualizer;

namespace DebuggerShared.Commands.QuickActions.Context
{
    using SafeDebuggerShared.Visualizer.Controller;
    using Microsoft.CodeAnalysis;
    using ShowAllInstancesService = DebuggerShared.Visualizer.DumpHeapVisualizer.ShowAllInstancesService;
    using SafeDebuggerShared.Services.Telemetries;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowAllInstancesQuickActionCommand : OzCommand<CaretContextData>
    {
        private readonly DebugController _debugController;
        private readonly ShowAllInstancesService _service;

        [ImportingConstructor]
        public ShowAllInstancesQuickActionCommand(DebugController debugController, ShowAllInstancesService service)
        {
            try
            {
                _debugController = debugController;
                _service = service;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// The same telemetry action is returned for every context.
        /// </summary>
        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.FeatureShowAllInstances;
        }

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            // A null type under the caret disables the action before the service is consulted.
            return context.SymbolTypeUnderCaret != null && _service.CanShowAllInstances(context.SymbolTypeUnderCaret);
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            // CSharpErrorMessageFormat gives the type name as C# spells it; the second argument is
            // passed as null.
            _service.Show(context.SymbolTypeUnderCaret.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat), null);
        }
    }
}
