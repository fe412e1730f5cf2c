using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    /// <summary>
    /// A class that encapsulates all the data necessary for a IModulePathResolver implementation to resolve the module path.
    /// </summary>
    public class ModuleResolveData
    {
        /// <summary>
        /// The process id where the module was loaded.
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// The path of the module in visual studio. Usually a full path.
        /// </summary>
        [NotNull]
        public string ModulePath { get; set; }

        /// <summary>
        /// The PDB path of the module.
        /// </summary>
        public string PdbPath { get; set; }
    }
}
