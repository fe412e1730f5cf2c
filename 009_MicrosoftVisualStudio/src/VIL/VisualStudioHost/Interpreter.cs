using System;
using System.Globalization;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// What the interpreter's host needs to know about the debug engine that uses it.
    /// </summary>
    [Flags]
    public enum InterpreterOptions
    {
        None = 0,
        /// <summary>Debugger visualizers (custom viewers) may run under the interpreter.</summary>
        Interpreter_EnableCustomViewers = 0x1,
        /// <summary>The options a debug engine's interpreter runs with.</summary>
        Debugger = Interpreter_EnableCustomViewers,
    }

    /// <summary>
    /// Answers the interpreter needs from the debug engine component that owns it.
    /// </summary>
    public interface IVilDebugEngineCallback
    {
        /// <summary>The async method state an async return stack frame stands for (an AsyncReturnStackFrame).</summary>
        object GetAsyncReturnStackFrame(DkmStackWalkFrame frame);

        /// <summary>A debugger pseudo-variable such as $returnvalue; 0 when found.</summary>
        int GetDebuggerCustomSymbol(string name, DkmInspectionSession inspectionSession, out DkmManagedReturnValueInfo returnValue);

        /// <summary>The debug engine's type for an interpreter type, in the given app domain.</summary>
        DkmClrType GetDkmClrType(DkmClrAppDomain appDomain, Type type);
    }

    /// <summary>
    /// The interpreter for one CLR runtime in a debuggee, as a debug engine component drives it:
    /// created, initialized for the runtime, told of module and process events, and asked to
    /// evaluate through EvaluationServices.
    /// </summary>
    public class Interpreter : IDisposable
    {
        private VSGlobalContext m_context;
        private VilEvaluationServices m_evaluationServices;

        public void SetCulture(CultureInfo culture)
        {
            VSHostResources.Culture = culture;
            DebuggerHostResources.Culture = culture;
        }

        public void InitializeForConcord(DkmClrRuntimeInstance runtimeInstance, int options, IVilDebugEngineCallback callback)
        {
            m_context = new VSGlobalContext(runtimeInstance, (InterpreterOptions)options, callback);
            m_evaluationServices = new VilEvaluationServices(m_context);
        }

        public VilEvaluationServices EvaluationServices
        {
            get { return m_evaluationServices; }
        }

        public VilTypeSystem TypeSystem
        {
            get { return m_context.TypeSystem; }
        }

        public void OnModuleLoad(object corModule)
        {
            m_context.OnModuleLoad(GetCorModule(corModule));
        }

        public void OnModuleUnload(object corModule)
        {
            m_context.OnModuleUnload(GetCorModule(corModule));
        }

        public void OnModuleModified(object corModule)
        {
            m_context.OnModuleModified(GetCorModule(corModule));
        }

        public void OnDebugTargetContinue()
        {
            m_context.OnDebugTargetContinue();
        }

        public void SetProcessExited()
        {
            m_context.SetProcessExited();
        }

        public void Dispose()
        {
            if (m_context != null)
            {
                m_context.Dispose();
                m_context = null;
            }
        }

        private CorModule GetCorModule(object corModule)
        {
            return new CorModule((ICorDebugModule)corModule, m_context.CorProcess);
        }
    }

    /// <summary>
    /// A counted hold on a synthetic assembly VilTypeSystem loaded; the assembly is unloaded when
    /// the last copy is disposed.
    /// </summary>
    public sealed class VilAssemblyHandle : IDisposable
    {
        private sealed class Shared
        {
            internal int Count;
        }

        private readonly VilTypeSystem m_typeSystem;
        private readonly Shared m_shared;
        private bool m_fDisposed;

        internal VilAssemblyHandle(VilTypeSystem typeSystem, Assembly assembly)
            : this(typeSystem, assembly, new Shared())
        {
        }

        private VilAssemblyHandle(VilTypeSystem typeSystem, Assembly assembly, Shared shared)
        {
            m_typeSystem = typeSystem;
            Assembly = assembly;
            m_shared = shared;
            m_shared.Count++;
        }

        public Assembly Assembly { get; }

        internal VilAssemblyHandle Copy()
        {
            return new VilAssemblyHandle(m_typeSystem, Assembly, m_shared);
        }

        public void Dispose()
        {
            if (m_fDisposed)
            {
                return;
            }
            m_fDisposed = true;
            if (--m_shared.Count == 0)
            {
                m_typeSystem.InternalReleaseAssembly(Assembly);
            }
        }
    }
}
