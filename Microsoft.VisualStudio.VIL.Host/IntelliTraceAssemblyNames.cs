/*
 * Holds the file name, with its .dll extension, of a profiler assembly.
 */
namespace Microsoft.VisualStudio.Vil
{
    internal static class IntelliTraceAssemblyNames
    {
        internal const string IntelliTraceProfiler = "Microsoft.IntelliTrace.Profiler.1.0.dll";
    }
}
