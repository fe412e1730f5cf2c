/*
 * Wraps a real host TextWriter as an object slot typed as System.IO.TextWriter. Public calls on it
 * are run through ProxyMarshaller against the wrapped writer, and non-public calls throw as not
 * hooked.
 */
using System.IO;

namespace Ilrun
{
    internal class TextWriterSlot : RealObjectSlot
    {
        public TextWriterSlot(IHost host, TextWriter writer)
            : base(host, writer, host.TypeUniverse.GetKnownType(System.Reflection.Adds.KnownType.System_IO_TextWriter))
        { }

        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            if (method.IsPublic)
            {
                Slot ret = ProxyMarshaller.Execute(virtualMachine, method, callArguments);
                // A null result from the proxied call is turned into a null slot, so the caller
                // always receives a slot.
                if (ret == null)
                {
                    return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                }
                return ret;
            }
            return this.ThrowMethodNotHooked(method);
        }
    }
}
