using System;
using System.Reflection;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using ReflectionMagic;
using VSDebugEngine.ClrInspector;

namespace Microsoft.VisualStudio.VIL.Common
{
    /// <summary>
    /// Reaches Visual Studio's CLR inspector, whose members are not public: its entry point (one per
    /// debug engine) and the data items it keeps on values, found by name in its assembly.
    /// </summary>
    internal static class Utils
    {
        private static readonly Assembly ClrInspectorAssembly = typeof(EvaluationResultContinuation).Assembly;
        private static readonly object EntrypointLock = new object();
        private static object s_entrypoint;

        public static dynamic GetClrInspectorEntrypoint()
        {
            lock (EntrypointLock)
            {
                if (s_entrypoint == null)
                {
                    Type type = ClrInspectorAssembly.GetType("VSDebugEngine.ClrInspector.Entrypoint", true);
                    s_entrypoint = Activator.CreateInstance(type, true);
                }
                return s_entrypoint.AsDynamic();
            }
        }

        /// <summary>
        /// The data item of the named inspector type on the value, or null.
        /// </summary>
        public static object GetDataItemFromContainer(DkmClrValue container, string typeName)
        {
            Type itemType = ClrInspectorAssembly.GetType(typeName, true);
            MethodInfo getDataItem = typeof(DkmDataContainer).GetMethod("GetDataItem").MakeGenericMethod(itemType);
            return getDataItem.Invoke(container, null);
        }

        public static Guid GetClrInspectorComponentId()
        {
            Type type = ClrInspectorAssembly.GetType("VSDebugEngine.ClrInspector.Entrypoint", true);
            return (Guid)type.GetField("ComponentId", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }
    }
}

namespace SolvaVex.ConcordComponent
{
    using Microsoft.VisualStudio.VIL.Common;

    /// <summary>
    /// While alive, the debug engine counts the running code as the CLR inspector's, so the
    /// inspector's code that QueryProcessor calls directly finds itself in its own component.
    /// </summary>
    internal sealed class TransitionToClrInspectorComponent : IDisposable
    {
        private static IntPtr s_componentHandle;
        private readonly IntPtr m_componentHandle;

        public TransitionToClrInspectorComponent()
        {
            if (s_componentHandle == IntPtr.Zero)
            {
                s_componentHandle = DkmComponentManager.FindComponentHandle(Utils.GetClrInspectorComponentId());
            }
            m_componentHandle = s_componentHandle;
            DkmComponentManager.PushComponentTransition(m_componentHandle);
        }

        public void Dispose()
        {
            DkmComponentManager.PopComponentTransition(m_componentHandle);
        }
    }
}
