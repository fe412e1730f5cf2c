/*
 * Wraps one VSGlobalContext for a debug engine. InitializeForConcord must run first, because it
 * creates the context and the evaluation services over it. Every other member except SetCulture,
 * EvaluationServices and Dispose dereferences the context. Module and process events are forwarded
 * to the context, with COM module objects wrapped over the context's process.
 */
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
            // Both resource classes get the culture, so messages from the host layer and the
            // debugger host layer come out in the same language.
            VSHostResources.Culture = culture;
            DebuggerHostResources.Culture = culture;
        }

        public void InitializeForConcord(DkmClrRuntimeInstance runtimeInstance, int options, IVilDebugEngineCallback callback)
        {
            // The int is cast to the InterpreterOptions flags without checking, and the evaluation
            // services are built over this same context.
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
                // Nulling the field makes a second Dispose do nothing.
                m_context = null;
            }
        }

        private CorModule GetCorModule(object corModule)
        {
            // The object must be an ICorDebugModule COM object, or the cast throws
            // InvalidCastException; each event gets a new wrapper.
            return new CorModule((ICorDebugModule)corModule, m_context.CorProcess);
        }
    }

}
