/*
 * Intercepts the runtime's resource-string lookup for the interpreter. When the call has two
 * arguments, a key and a fallback text, it returns the fallback if present. Otherwise it returns
 * built-in English text for three known keys, and failing that the key itself, wrapped as a string
 * slot. Any other argument count trips an assertion.
 */
using System;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc.Hooks
{
    // https://github.com/dotnet/coreclr/blob/master/src/mscorlib/src/System/SR.cs
    static class System_SR
    {
        [MethodHook]
        internal static Slot GetResourceString(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            switch (args.Args.Length)
            {
                case 2:
                    {
                        string key = args.Args[0].GetAsString();
                        string value = args.Args[1].GetAsString();

                        // Built-in texts are consulted only when the caller supplied no fallback.
                        // For example, key "Arg_ParamName_Name" with a null value yields
                        // "Parameter name: {0}".
                        if (value == null)
                        {
                            switch (key)
                            {
                                case "Exception_WasThrown":
                                    value = "Exception of type '{0}' was thrown.";
                                    break;
                                case "Arg_ParamName_Name":
                                    value = "Parameter name: {0}";
                                    break;
                                case "TaskT_DebuggerNoResult":
                                    value = "{Not yet computed}";
                                    break;
                            }
                        }

                        if (value != null)
                        {
                            return Utility.GetSlotForString(vm.SlotFactory, value);
                        }
                        else
                        {
                            // Any key outside the three, with no fallback, comes back as the key
                            // text itself.
                            return Utility.GetSlotForString(vm.SlotFactory, key);
                        }
                    }
                default:
                    // If Verify returns, control breaks out of the switch and reaches the null
                    // return below.
                    Assert.Verify(false, "Unexpected overload");
                    break;
            }

            return null;
        }
    }
}
