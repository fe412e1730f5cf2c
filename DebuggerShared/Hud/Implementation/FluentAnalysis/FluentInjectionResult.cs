/*
 * Holds the outcome of an injection attempt, either an invocation expression or a
 * FluentInjectionException, and each single-argument constructor sets the other value to null.
 */
namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    internal class FluentInjectionResult
    {
        public FluentInjectionResult(string invocationExpression) : this(invocationExpression, null)
        { }
        public FluentInjectionResult(FluentInjectionException error) : this(null, error)
        { }

        public FluentInjectionResult(string invocationExpression, FluentInjectionException error)
        {
            InvocationExpression = invocationExpression;
            Error = error;
        }

        public string InvocationExpression { get; }
        public FluentInjectionException Error { get; }
    }
}
