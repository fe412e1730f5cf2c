/*
 * Context data for the fluent-analysis commands: it carries one FluentPart, which may be null, and
 * tags itself with the FluentAnalysis context.
 */
namespace DebuggerShared.Commands.FluentAnalysis
{
    using DebuggerShared.Hud.Implementation.FluentAnalysis;
    using DebuggerShared.Visualizer;
    using DebuggerShared.Visualizer.Factory;

    public class OpenFluentFlowPartContextData : ContextData
    {
        private readonly FluentPart _fluentPart;

        public OpenFluentFlowPartContextData(FluentPart fluentPart) : base(SolvaVexContext.FluentAnalysis)
        {
            _fluentPart = fluentPart;
        }

        public FluentPart Part => _fluentPart;
    }
}
