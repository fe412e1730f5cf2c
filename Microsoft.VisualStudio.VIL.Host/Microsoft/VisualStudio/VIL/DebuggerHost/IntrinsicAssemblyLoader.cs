using System.IO;
using System.Reflection.Adds;
using Microsoft.MetadataReader;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Opens the assembly that declares the debugger's intrinsic methods
    /// (Microsoft.VisualStudio.Debugger.Clr.IntrinsicMethods). It ships with the debug engine: it is
    /// looked for beside the engine's assembly.
    /// </summary>
    internal static class IntrinsicAssemblyLoader
    {
        internal const string IntrinsicMethodsAssemblyFileName = "Microsoft.VisualStudio.Debugger.Runtime.dll";

        internal static MetadataFile LoadIntrinsicMethodsAssembly()
        {
            string engineDirectory = Path.GetDirectoryName(typeof(Microsoft.VisualStudio.Debugger.DkmDataItem).Assembly.Location);
            string path = Path.Combine(engineDirectory, IntrinsicMethodsAssemblyFileName);
            return new MetadataDispenser().OpenFileAsFileMapping(path);
        }
    }
}
