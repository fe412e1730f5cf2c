/*
 * Offers a context-menu action that sets a breakpoint on the setter of the property behind the
 * selected value, breaking only when the setter receives a value other than the current one. MEF
 * supplies one shared instance with the setter breakpoint window controller and the property
 * helper. CanExecuteImpl asks the helper whether the value suits a setter breakpoint. ExecuteImpl
 * passes the value and the CreatePredicateForValue condition to the window controller.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddSetterBreakpointContextCommand : ContextCommand
    {
        private readonly SetterBreakpointWindowController _windowController;
        private readonly BreakpointOnPropertyHelper _helper;

        [ImportingConstructor]
        public AddSetterBreakpointContextCommand(SetterBreakpointWindowController windowController,
            BreakpointOnPropertyHelper helper)
        {
            try
            {
                _windowController = windowController;
                _helper = helper;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureAddSetterBreakpoint;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return !_windowController.IsEditorOpen && _helper.IsValidForASetterBreakpoint(context.Value);
        }

        /// <summary>
        /// CanExecuteImpl does not test the runtime type, so a value that is not a DebugValue is
        /// rejected here with InvalidOperationException.
        /// </summary>
        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var contextDebugValue = context.Value as DebugValue;
            if (contextDebugValue == null)
            {
                throw new InvalidOperationException("The specified context does not contain a DebugValue!");
            }

            var predicate = CreatePredicateForValue(context);
            _windowController.AddSetterBreakpoint(contextDebugValue, true, predicate);
        }
        /// <summary>
        /// In a property setter, value is the incoming argument, so a literal 5 yields "value !=
        /// 5". Without a literal, the condition compares value.ToString() with the text
        /// GetToString() returns.
        /// </summary>
        public static string CreatePredicateForValue(ExpressionTextAndValue context)
        {
            var literalExpression = "";
            if (DataValueToCodeLiteralConverter.TryConvertToText(context.Value, out literalExpression))
            {
                return $"value != {literalExpression}";
            }
            else
            {
                return $"value.ToString() != {context.Value.GetToString()}";
            }
        }

    }
}
