/*
 * Adds a conditional breakpoint at the debugger's current parsed location. A context object
 * carries an expression text and a condition. The MEF-exported command runs only when both are
 * present. It asks the debug controller for fresh parse data, then passes the file path, line,
 * column and the joined condition text to the conditional breakpoint editor controller. That
 * controller is kept in a static field that the constructor sets, so the static
 * CreateConditionalBreakpoint depends on an instance having been constructed first.
 */
using System;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared;
using DebuggerShared.UI.AddSetterBreakpoints;
using Microsoft.CodeAnalysis;
using EnvDTE;

namespace DebuggerShared.Commands.Breakpoint
{
    using System.ComponentModel.Composition;
    using SafeDebuggerShared.Visualizer.Controller;

    public class AddConditionalBreakpointContextData : ContextData
    {
        public AddConditionalBreakpointContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }

        public string ExpressionText { get; set; }
        public string Condition { get; set; }
        
        public ISymbol Symbol { get; set; }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddConditionalBreakpointCommand : OzCommand<AddConditionalBreakpointContextData>
    {
        #region Constructors
        private readonly DebugController _debugController;
        /// <summary>
        /// Static so the static CreateConditionalBreakpoint can reach it. Each construction of the
        /// command overwrites it with the injected controller.
        /// </summary>
        private static ConditionalBreakpointEditorWindowController _conditionalBreakpointController;

        [ImportingConstructor]
        public AddConditionalBreakpointCommand(DebugController debugController, ConditionalBreakpointEditorWindowController conditionalBreakpointController)
        {
            // Any exception here is only logged, without showing error UI, so composition of the
            // part continues.
            try
            {
                _debugController = debugController;
                _conditionalBreakpointController = conditionalBreakpointController;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        #endregion

        public override TelemetryAction GetTelemetryAction(AddConditionalBreakpointContextData context)
        {
            return TelemetryAction.FeatureAddConditionalBreakpoint;
        }

        protected override bool CanExecuteImpl(AddConditionalBreakpointContextData context)
        {
            // Only null is rejected; empty strings for either value still allow execution.
            return context.ExpressionText != null && context.Condition != null;
        }

        protected override void ExecuteImpl(AddConditionalBreakpointContextData context)
        {
            // Parse data is fetched at execute time, so file, line and column reflect the current
            // debugger location.
            var debugBreakporData = _debugController.GetUpdatedParseData();
            // The condition is plain concatenation with no separator. For example, ExpressionText
            // "x" and Condition " > 5" give "x > 5".
            CreateConditionalBreakpoint(debugBreakporData.ParsedFilePath, debugBreakporData.DebuggerLocation.Line, debugBreakporData.DebuggerLocation.Column, context.ExpressionText + context.Condition);
        }

        public static void CreateConditionalBreakpoint(string file, int line, int column, string condition)
        {
            _conditionalBreakpointController.AddConditionalBreakpoint(file, line, column, condition);
        }
    }
}
