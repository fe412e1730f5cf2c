/*
 * Opens the all-instances view for a type when the caret action starts on its declaration. The
 * command accepts only non-static type declarations and only while the debugger can evaluate
 * expressions. The view is opened through the shared service, which receives the type's fully
 * qualified name.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DumpHeapVisualizer;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowAllInstancesDeclarationCommand : OzCommand<DeclarationContextData>
    {
        /// <summary>
        /// Consulted only to check that expressions can be evaluated right now.
        /// </summary>
        private readonly DebugController _debugController;
        /// <summary>
        /// Does the actual search and display, and is shared with the value-in-all-instances
        /// command.
        /// </summary>
        private readonly ShowAllInstancesService _service;

        [ImportingConstructor]
        public ShowAllInstancesDeclarationCommand(DebugController debugController, ShowAllInstancesService service)
        {
            try
            {
                _debugController = debugController;
                _service = service;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.FeatureShowAllInstances;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            // Only a type that can have instances, while the debugger is stopped.
            return context.Declaration is TypeDeclarationSyntax && !context.IsStatic && _debugController.CanEvaluateExpressionsNow();
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // The cast relies on CanExecuteImpl having accepted only type declarations. The second
            // argument is null, whereas the value variant passes a member name.
            _service.Show(((TypeDeclarationSyntax)context.Declaration).GetFullyQualifiedName(), null);
        }
    }
}
