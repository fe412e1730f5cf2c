/*
 * Specializes tracepoint previews for setter tracepoints. Scope is checked with the setter prefix
 * analyzer. Each placeholder is rewritten through SetterExperessionCalculator with the stored
 * additional data and then evaluated in the debugger. A preview is offered only when that data
 * carries an object id.
 */
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using SolvaVex.Debugger.Probe;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public class SetterTracepointPreviewGenerator : TracepointPreviewGeneratorBase
    {
        private SetterBreakpointAdditionalData _additionalData;
        public SetterTracepointPreviewGenerator(
            Debugger4 debugger,
            DebuggerBreakStateData breakStateData,
            SetterBreakpointAdditionalData additionalData)
            : base(debugger, breakStateData, new SetterTracepointLexicalScopeAnalyzer())
        {
            _additionalData = additionalData;
        }

        protected override IDataValue EvaluateExpression(string expression)
        {
            // The rewritten text, not the expression as typed, is what the debugger evaluates, so
            // the result depends on the additional data given to the constructor.
            expression = SetterExperessionCalculator.CalculateSimulatedSetterExpression(expression, _additionalData);
            return _debugger.EvaluateWithSideEffects(expression);
        }

        protected override bool IsAVariableBeingDeclared(string expression)
        {
            // No declaration check applies to setters, so placeholders here never get the "not
            // initialized" error.
            return false;
        }

        protected override bool CanShowPreview(string expression)
        {
            // A null or empty ObjectId makes GetPreviewText return the "Preview is unavailable"
            // text.
            return !string.IsNullOrEmpty(_additionalData.ObjectId);
        }

    }
}
