/*
 * Interpreter hook that formats a delegate's function pointer for display. The pointer is resolved
 * to a method through the host service, giving that method's full name; failing that, it is shown
 * as a zero-padded hex address.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Clr.NativeCompilation;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc.Hooks
{
    class System_Delegate
    {
        [MethodHook()]
        public static Slot DebuggerFunctionPointerFormattingHook(VirtualMachine vm, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs args)
        {
            IntPtr functionPointer = SlotDecoder.GetAsIntPtr(args.Args[0]);
            string str = FormatFunctionPointer(vm.TypeUniverse, functionPointer);
            return Utility.GetSlotForString(vm.SlotFactory, str);
        }

        private static string FormatFunctionPointer(ITypeUniverse typeUniverse, IntPtr functionPointer)
        {
            MethodBase methodBase = ClrNcHostService.ResolveFunctionPointer(typeUniverse, functionPointer);
            if (methodBase != null)
            {
                return methodBase.FullName;
            }
            else
            {
                // Pads to pointer width: 8 hex digits in a 32-bit process and 16 in a 64-bit one,
                // for example 0x00401000.
                string format = IntPtr.Size == 4 ? "x8" : "x16";
                return "0x" + functionPointer.ToString(format);
            }
        }
    }

}
