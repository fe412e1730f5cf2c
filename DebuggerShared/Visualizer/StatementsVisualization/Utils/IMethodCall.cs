/*
 * One recorded method call: its name, its returned value, and checks against a Roslyn method or
 * property symbol.
 */
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.StatementsVisualization.Utils
{
    public interface IMethodCall
    {
        string MethodName { get; }

        IDataValue ReturnValue { get; }

        bool IsCallToMethod(IMethodSymbol expectedMethod);
        bool IsCallToProperty(IPropertySymbol expectedProperty);
    }
}
