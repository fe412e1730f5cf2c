/*
 * Decides whether a given method call is supported.
 */
namespace DebuggerShared.Visualizer.StatementsVisualization.Utils
{
    public interface IMethodCallFilter
    {
        bool IsSupportedMethod(IMethodCall methodCall);
    }
}
