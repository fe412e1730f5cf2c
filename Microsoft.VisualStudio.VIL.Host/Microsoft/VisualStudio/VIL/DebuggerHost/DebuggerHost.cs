/*
 * Adapts the interpreter's default host to a debugging session. Nearly every override forwards to
 * the shared GlobalContext reached through the virtual app domain, and falls back to DefaultHost
 * only where the context has no answer. Static fields go through the per-app-domain repository in
 * the context's side-effect bag.
 */
using System.Reflection.Adds;
using System;

using Microsoft.VisualStudio.Debugger.Metadata;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

using Ilrun;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class DebuggerHost : DefaultHost
    {
        /// <summary>
        /// AD is global for this host, because we should not keep track of the current AD's as in the other hosts.
        /// The slot factory is also a GlobalSlotFactory for the same reason.
        /// </summary>
        private VirtualAppDomain m_appDomain;
        internal GlobalContext GlobalContext { get { return m_appDomain.GlobalContext; } }
        /// <summary>
        /// The base gets a new SlotFactory plus this app domain's assembly resolver and the
        /// context's dispatch resolver and resource manager.
        /// </summary>
        public DebuggerHost(VirtualAppDomain ad)
            : base(new SlotFactory(), ad.AssemblyResolver, ad.GlobalContext.VirtualDispatchResolver, ad.GlobalContext.ResourceAssemblyManager)
        {
            m_appDomain = ad;
        }
        protected override StaticFieldRepository StaticFieldRepository
        {
            // Fetched from the side-effect bag on every access instead of being stored, so the
            // host always uses the repository the bag currently holds for this app domain.
            get { return GlobalContext.SideEffectBag.GetStaticFieldRepository(m_appDomain); }
        }
        public override void OnInterpreterExecutionException(VirtualMachine vm, InterpreterExecutionException exception)
        {
            GlobalContext.OnInterpreterExecutionException(vm, exception);
        }
        public override bool IsClrNativeCompilation()
        {
            return GlobalContext.IsClrNativeCompilation();
        }
        public override IClrNcHostService GetClrNcHostService()
        {
            return GlobalContext.GetClrNcHostService();
        }
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        internal override Assembly ResolveAssemblyNoThrowOnError(AssemblyName name)
        {
            // TypeUniverse must be an AssemblyResolver here, or the cast throws.
            var ar = (AssemblyResolver) TypeUniverse;
            var result = ar.TryResolveAssembly(name);
            if (result == null)
            {
                // Reached only when the resolver has no match; the loader also gets the context's
                // special-cased assemblies.
                result = FusionHelper.LoadAssemblyByName(ar, name, false, GlobalContext.SpecialCasedAssemblies);
            }
            return result;
        }
        public override int GetSizeOfComplexType(Type type)
        {
            // A null layout falls back to the base size computation.
            var layout = GlobalContext.ObjectLayoutManager.GetLayout(type);
            if(layout != null)
                return layout.ObjectSize;
            return base.GetSizeOfComplexType(type);
        }
        public override Slot GetStaticFieldAddress(FieldInfo field, VirtualMachine virtualMachine)
        {
            // The cast expects the bag to hold a DebuggerContextStaticFieldRepository, which
            // returns a deferred address slot for types whose static constructor was emulated and
            // the real debuggee address otherwise.
            return ((DebuggerContextStaticFieldRepository) StaticFieldRepository).GetStaticFieldAddress(field, this);
        }
        public override Slot TryExecuteMethod(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            // Null means the context does not handle this method, so the base host interprets it.
            Slot result = GlobalContext.TryExecuteMethod(virtualMachine, method, args);
            if(result != null)
                return result;
            return base.TryExecuteMethod(virtualMachine, method, args);
        }
        public override SourceLocation[] GetSourceLocations(ExceptionStackFrame[] frames)
        {
            return GlobalContext.GetSourceLocations(frames);
        }
        internal override string GetVirtualExceptionMessageForLmrException(VirtualMachine vm, Exception lmrException)
        {
            return GlobalContext.GetVirtualExceptionMessageForLmrException(vm, lmrException);
        }
        public override IVirtualStackFrame CreateStackFrameForMethodCall(VirtualMachine virtualMachine, MethodBase method, IVirtualStackFrame caller)
        {
            // Frames use debugger-specific variable storage only while real func eval is allowed.
            if (GlobalContext.ShouldDoRealFuncEval())
            {
                return new DebuggerHostFrame(virtualMachine, method, caller);
            }
            else
            {
                return base.CreateStackFrameForMethodCall(virtualMachine, method, caller);
            }
        }

        public override bool IsReflectionObjectDecodingNecessaryForObjectIdentityComparison(Slot s1, Slot s2)
        {
            // Decoding is skipped only when both slots are ICorValueSlot.
            return !(s1 is ICorValueSlot) || !(s2 is ICorValueSlot);
        }

        public override bool IsEvaluationCanceledOrTimedOut()
        {
            return GlobalContext.IsEvaluationCanceled() || VirtualMachine.IsCurrentEvaluationTimedOut();
        }

    }
}
