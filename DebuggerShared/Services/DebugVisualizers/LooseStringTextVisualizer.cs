/*
 * Shows a named text visualizer for a string. The stored text becomes a verbatim-string
 * expression, which the debugger evaluates without side effects. The visualizer on the result
 * whose name matches the one given at construction is then shown. A failure at either step is
 * logged as an error and not thrown.
 */
using System.Linq;
using DebuggerShared.Extension_Methods;
using static SolvaVex.Infrastructure.Common.Consts;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services.DebugVisualizers {
    internal class LooseStringTextVisualizer : DebuggerVisualization
    {
        public string VariableName { get; set; }
        public string StringValue { get; set; }
        public Visualizer.ExpressionEvaluation.TextVisualizers.TextVisualizerInfo TextVisualizer { get; set; }

        public LooseStringTextVisualizer(string variableName, string stringValue, Visualizer.ExpressionEvaluation.TextVisualizers.TextVisualizerInfo textVisualizer) : base(textVisualizer.Name)
        {
            VariableName = variableName;
            StringValue = stringValue;
            TextVisualizer = textVisualizer;
        }

        public override void ShowVisualization()
        {
            // "@" is the C# verbatim-literal marker, so backslashes inside a quoted StringValue
            // are not read as escape sequences.
            var expressionWithPotentiallyExpensiveSideEffects = "@" + StringValue;
            var lazyEvaluatedValue = VisualStudioServices.DteDebugger.EvaluateWithoutSideEffects(expressionWithPotentiallyExpensiveSideEffects, DEBUGGER_TIMEOUT_MILISEC);

            // Any result that is not a DebugValue, such as an evaluation error, is logged together
            // with the expression.
            var debugValue = lazyEvaluatedValue as DebugValue;
            if (debugValue != null)
            {
                Visualize(debugValue);
            }
            else
            {
                Logger.SolvaVex.ErrorFormat("Trying to evaluate string in debugger returned an error: {0}. Text was: {1}.", lazyEvaluatedValue, expressionWithPotentiallyExpensiveSideEffects);
            }
        }

        private void Visualize(DebugValue debugValue)
        {
            // SingleOrDefault throws if two visualizers share the name. If none matches, it
            // returns null and the error below is logged.
            var visualizerToUse = debugValue.GetVisualizerInfos().SingleOrDefault(v => v.VisualizationName == TextVisualizer.Name);
            if (visualizerToUse != null)
            {
                visualizerToUse.ShowVisualization();
            }
            else
            {
                Logger.SolvaVex.ErrorFormat("Could not find the {0} text visualizer", TextVisualizer.Name);
            }
        }
    }
}
