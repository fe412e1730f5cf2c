/*
 * Keeps, for each debug-engine inspection session, the assemblies the interpreter loaded for
 * compiled inspection queries. GetInstance attaches one instance to the session on first use,
 * bound to the runtime's helper. GetQueryAssembly loads each query's binary once through the
 * helper's type system and then reuses the handle. Closing the session disposes every handle.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio.VIL.VisualStudioHost;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// SolvaVex's interpreter's share of an inspection session: the compiled query assemblies it
    /// loaded, one per query, unloaded when the session closes (the debuggee continues).
    /// </summary>
    internal class SolvaVexInspectionSession : DkmDataItem
    {
        private readonly SolvaVexVilHelper m_helper;
        /// <summary>
        /// Keyed by the query object; GetQueryAssembly and OnClose both lock this dictionary before
        /// touching it.
        /// </summary>
        private readonly Dictionary<DkmCompiledClrInspectionQuery, VilAssemblyHandle> m_queryAssemblies =
            new Dictionary<DkmCompiledClrInspectionQuery, VilAssemblyHandle>();

        private SolvaVexInspectionSession(SolvaVexVilHelper helper)
        {
            m_helper = helper;
        }

        public static SolvaVexInspectionSession GetInstance(DkmClrRuntimeInstance runtimeInstance, DkmInspectionSession inspectionSession)
        {
            var instance = inspectionSession.GetDataItem<SolvaVexInspectionSession>();
            if (instance != null)
                return instance;
            // CreateNew attaches the item to the session, and later calls find it through
            // GetDataItem above.
            instance = new SolvaVexInspectionSession(SolvaVexVilHelper.GetOrCreateInstance(runtimeInstance));
            inspectionSession.SetDataItem(DkmDataCreationDisposition.CreateNew, instance);
            return instance;
        }

        /// <summary>
        /// The query's compiled assembly, loaded into the frame's app domain.
        /// </summary>
        public Assembly GetQueryAssembly(DkmStackWalkFrame frame, DkmCompiledClrInspectionQuery query)
        {
            lock (m_queryAssemblies)
            {
                if (!m_queryAssemblies.TryGetValue(query, out VilAssemblyHandle handle))
                {
                    // The assembly is loaded into the app domain of the first frame that asks for
                    // this query; later calls for the same query return that assembly whatever
                    // their frame.
                    var appDomain = ((DkmClrModuleInstance)frame.ModuleInstance).AppDomain;
                    handle = m_helper.TypeSystem.LoadSyntheticAssemblyFromBytes(appDomain, query.Binary);
                    m_queryAssemblies.Add(query, handle);
                }
                return handle.Assembly;
            }
        }

        protected override void OnClose()
        {
            lock (m_queryAssemblies)
            {
                // Every loaded query assembly is released, then the map is emptied.
                foreach (VilAssemblyHandle handle in m_queryAssemblies.Values)
                    handle.Dispose();
                m_queryAssemblies.Clear();
            }
        }
    }
}
