/*
 * Turns debugger type strings into Roslyn TypeInfo or DebugTypeInfo. ITypeFinder starts from an
 * evaluated IDataValue instead of the concrete and declared names.
 */
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer
{
    public interface IDebuggerTypeStringAnalyzer
    {
        TypeInfo GetTypeInfo(string typeInCSharp);

        DebugTypeInfo GetTypeInfo(string concreteType, string declaredType);
    }

    public interface ITypeFinder
    {
        DebugTypeInfo GetTypeInfo(IDataValue value);

        TypeInfo GetTypeInfo(string typeInCSharp);
    }
}
