using System.Collections.Generic;
using System.IO;
using Mono.Cecil;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// Resolves the references of an assembly being woven: from the folder of that assembly, then from
    /// the given folders (the extension's own, where the probe lies), then as Cecil does by default.
    /// </summary>
    class SolvaVexAssemblyResolver : DefaultAssemblyResolver
    {
        public SolvaVexAssemblyResolver(string assemblyPath, IEnumerable<string> searchDirectories)
        {
            AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(assemblyPath)));

            foreach (var directory in searchDirectories)
            {
                AddSearchDirectory(directory);
            }
        }
    }
}
