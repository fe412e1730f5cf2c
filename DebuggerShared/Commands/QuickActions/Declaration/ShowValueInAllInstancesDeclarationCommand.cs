/*
 * Opens the all-instances view for the containing type of a field or property declaration and
 * names that member so its values are shown. The command is allowed only for non-static members
 * that have a containing type, and only while the debugger can evaluate expressions. It shares
 * ShowAllInstancesService with the type-level command and differs from it only in passing the
 * member name.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DumpHeapVisualizer;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowValueInAllInstancesDeclarationCommand : OzCommand<DeclarationContextData>
    {
        /// <summary>
        /// Consulted only to check that expressions can be evaluated now.
        /// </summary>
        private readonly DebugController _debugController;
        /// <summary>
        /// The same shared service as the type-level command; the member name passed to it selects
        /// the values to show.
        /// </summary>
        private readonly ShowAllInstancesService _service;

        [ImportingConstructor]
        public ShowValueInAllInstancesDeclarationCommand(DebugController debugController, ShowAllInstancesService service)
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
            return TelemetryAction.FeatureShowValueInAllInstances;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            // Only an instance property or field of a type, while the debugger is stopped.
            return (context.Declaration is PropertyDeclarationSyntax || context.Declaration is FieldDeclarationSyntax)
                   && context.ContainingType != null && !context.IsStatic && _debugController.CanEvaluateExpressionsNow();
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // ContainingType was checked for null in CanExecuteImpl. For a property named Total in
            // a class named Order, the service receives Order's fully qualified name and "Total".
            _service.Show(context.ContainingType.GetFullyQualifiedName(), context.Name);
        }
    }
}
