using Microsoft.VisualStudio.Debugger.Metadata;
using System.Collections.Generic;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Frame that keeps track of the Slots that are on its IL stack. These (or their descendants) should be securely pinned on receiving
    /// a OnBeforeFuncEval() kind of call.
    /// </summary>
    internal abstract class FuncEvalEnabledFrame : BaseFrame
    {
        protected abstract Slot[] GetLocalsToProtect();

        // The pushed values and the locals of this frame and its callers are protected before a FuncEval.
        private readonly FuncEvalEnabledFrame m_caller;
        private List<PersistentValue> m_persistentValues = new List<PersistentValue>();

        /// <summary>
        /// Values pushed on this frame that have not yet been protected.
        /// </summary>
        private List<Slot> m_valuesToProtect = new List<Slot>();
        private Dictionary<Slot, object> m_protectedValues = new Dictionary<Slot, object>();

        public FuncEvalEnabledFrame(VirtualMachine vm, MethodBase method, IVirtualStackFrame caller)
            : base(vm, method)
        {
            m_caller = (FuncEvalEnabledFrame)caller;
        }

        public override Slot Push(Slot slot)
        {
            m_valuesToProtect.Add(slot);
            Slot pushedSlot = base.Push(slot);
            if (slot != pushedSlot)
            {
              m_valuesToProtect.Add(pushedSlot);
            }

            return pushedSlot;
        }

        public void OnBeforeFuncEval()
        {
            if (m_caller != null)
            {
                m_caller.OnBeforeFuncEval();
            }
            foreach (Slot slot in m_valuesToProtect)
            {
                if (!IsValueProtected(slot))
                {
                    m_persistentValues.Add(PersistentValue.Create(slot));
                    m_protectedValues.Add(slot, null);
                }
            }
            m_valuesToProtect.Clear();

            Slot[] locals = GetLocalsToProtect();
            // A frame may have no locals to protect.
            if (locals!=null)
            {
                for (int i = 0; i < locals.Length; ++i)
                {
                    Slot local = locals[i];
              // Local can be null in the case when only partial protection is available.
                    if (local != null && !IsValueProtected(local))
                    {
                        m_persistentValues.Add(PersistentValue.Create(local));
                        m_protectedValues.Add(local, null);
                    }
                }
            }
        }

        protected bool IsValueProtected(Slot value)
        {
            if (!m_protectedValues.ContainsKey(value))
            {
                if (m_caller == null)
                {
                    return false;
                }
                else
                {
                    return m_caller.IsValueProtected(value);
                }
            }
            else
            {
                return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (PersistentValue value in m_persistentValues)
                {
                    value.Dispose();
                }
                m_persistentValues = null;
                m_valuesToProtect = null;
                m_protectedValues = null;
            }
        }
    }
}
