/*
 * Emulates a System.WeakReference by holding its target as an ordinary field, so get_Target
 * returns the last stored slot and the target is listed as a child slot. Public get_Target and
 * set_Target are answered here, with set_Target replacing the target and returning a null slot.
 * Every other call falls through to HookedObjectSlot.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class WeakReferenceSlot : HookedObjectSlot
    {
        private Slot m_target;

        internal WeakReferenceSlot(Slot target)
            : base(target.Host, WeakReferenceSlot.GetTypeOfWeakReference(target))
        {
            m_target = target;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_target }; }
        }

        /// <summary>
        /// The slot type is resolved from the target's type universe, and a static helper is used
        /// because it must run inside the base constructor call.
        /// </summary>
        private static Type GetTypeOfWeakReference(Slot target)
        {
            return target.TypeUniverse.GetKnownType(KnownType.System_WeakReference);
        }
      
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            //
            // Hook the methods to store and return the target field value
            //
            if (method.IsPublic)
            {
                switch (method.Name)
                {
                    case "get_Target": // public virtual Object get_Target();
                        useInterpreter = false;
                        return m_target;
                    case "set_Target": // public virtual void set_Target(Object target);
                        useInterpreter = false;
                        // Args[0] is stored as it is, so a null slot argument becomes the new
                        // target.
                        m_target = callArguments.Args[0];
                        return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                }
            }

            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
