/*
 * Interpreter hook that returns the full name of the type passed as its first argument as a string
 * slot. With no argument, or an argument that is not a type slot, it raises an asserted
 * interpreter error.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System.Reflection.Adds;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc.Hooks
{
    static class Internal_Reflection_Execution_PayForPlayExperience_MissingMetadataExceptionCreator
    {
        [MethodHook()]
        internal static Slot GetTypeHandleIfAvailable(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            TypeSlot slot = null;

            if (args.Args.Length != 0)
            {
                slot = args.Args[0] as TypeSlot;
            }

            if (slot == null)
            {
                throw new AssertedInterpreterExecutionException("Could not find type to format");
            }

            string slotname = slot.FullName;
            return Utility.GetSlotForString(vm.SlotFactory, slotname);
        }
    }
}
