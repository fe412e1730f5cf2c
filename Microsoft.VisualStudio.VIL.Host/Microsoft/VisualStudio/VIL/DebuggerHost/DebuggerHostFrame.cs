/*
 * Interpreter stack frame for a debugger session that keeps its arguments and locals in a
 * FrameVariableContainer built for the method, while the FuncEvalEnabledFrame base supplies the
 * rest of the frame behavior. Every argument and local accessor forwards to the container by
 * index, except the address getters, which return slots holding this frame and the index.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    // All methods unless otherwise stated have a ~DC_InterpretContext precondition
    internal class DebuggerHostFrame : FuncEvalEnabledFrame
    {
        private readonly FrameVariableContainer m_varContainer;
        public DebuggerHostFrame(VirtualMachine vm, MethodBase method, IVirtualStackFrame caller)
            : base(vm, method, caller)
        {
            // Built per frame from the VM and method, so each call gets its own variable storage.
            m_varContainer = new FrameVariableContainer(vm, method);
        }
        public override void InitForInterpretation(CallArgs args)
        {
            base.InitForInterpretation(args);
            // Runs after base initialization, so the container receives the call's arguments once
            // the frame itself is set up.
            m_varContainer.Initialize(args);
        }
        public override Type GetArgType(int index)
        {
            return m_varContainer.GetArgType(index);
        }
        public override Type GetLocalType(int index)
        {
            return m_varContainer.GetLocalType(index);
        }
        public override Slot GetArgument(int index)
        {
            return m_varContainer.GetArg(index);
        }
        public override void SetArgument(int index, Slot value)
        {
            m_varContainer.SetArg(index, value);
        }
        public override Slot GetArgumentAddress(int index)
        {
            // The slot keeps the frame and index rather than a copy of the value, so it stays tied
            // to this frame's argument.
            return new ArgumentAddressSlot(this, index, VM.Host);
        }
        public override Slot GetLocalVariable(int index)
        {
            return m_varContainer.GetLocal(index);
        }
        public override void SetLocalVariable(int index, Slot value)
        {
            m_varContainer.SetLocal(index, value);
        }
        public override Slot GetLocalVariableAddress(int index)
        {
            return new LocalAddressSlot(this, index, VM.Host);
        }

        public override VirtualAddress GetVAForLocal(int localIdx)
        {
            return m_varContainer.GetVAForLocal(localIdx);
        }
        public override VirtualAddress GetVAForArg(int argIdx)
        {
            return m_varContainer.GetVAForArg(argIdx);
        }

        protected override Slot[] GetLocalsToProtect()
        {
            // Hands the container's raw locals array to the base, which decides what to protect.
            return m_varContainer.GetRawLocals();
        }
        protected override int GetLocalCount()
        {
            return m_varContainer.GetLocalCount();
        }
        protected override string FormatLocal(int index)
        {
            return m_varContainer.FormatLocal(index);
        }
        protected override string FormatArg(int index)
        {
            return m_varContainer.FormatArg(index);
        }
    }
}
