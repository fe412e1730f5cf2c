/*
 * Maps runtime-import, math, resource, reflection, visualizer and delegate-formatting methods to
 * handler delegates, and turns native code addresses back into metadata methods for the
 * interpreter. GetHostMethodHooks only builds descriptors, each naming a target method and its
 * handler. GetObjectLayout and ResolveFunctionPointer both start from the debugger's CLR runtime
 * instance, which they reach through an AssemblyResolver. ResolveFunctionPointer finds the loaded
 * module whose address range holds a pointer, turns the pointer into an offset, asks the debugger
 * for the instruction address there, and resolves the method token through that module's metadata.
 * TryResolveFunctionPointerDestination accepts slots made by GetSlotForRuntimeMethodHandle
 * directly and sends any other slot through that address lookup.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Clr.NativeCompilation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc
{
    using global::Ilrun;
    using Hooks;

    /// <summary>
    /// Keeps no fields, so all state comes from the arguments passed to each call and from the
    /// debugger objects reached through them.
    /// </summary>
    class ClrNcHostService : IClrNcHostService
    {
        /// <summary>
        /// Iterator method: nothing runs until the result is enumerated, and each new enumeration
        /// builds a fresh set of descriptors. Each descriptor gives an assembly name (null in most
        /// entries here), a type's full name, a method name and the delegate that handles calls to
        /// that method. The typeUniverse argument is not read by this body.
        /// </summary>
        public IEnumerable<MethodHookDescriptor> GetHostMethodHooks(ITypeUniverse typeUniverse)
        {
            // The entries from here through TryArrayCopy all target the type
            // System.Runtime.RuntimeImports, and each is handled by the member of
            // System_Runtime_RuntimeImports with the same name. This first run covers
            // garbage-collector queries and settings, such as finalization, generation counts,
            // latency mode and large-object-heap compaction.
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhSuppressFinalize", System_Runtime_RuntimeImports.RhSuppressFinalize);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetMaxGcGeneration", System_Runtime_RuntimeImports.RhGetMaxGcGeneration);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetGcCollectionCount", System_Runtime_RuntimeImports.RhGetGcCollectionCount);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhReRegisterForFinalize", System_Runtime_RuntimeImports.RhReRegisterForFinalize);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetGcLatencyMode", System_Runtime_RuntimeImports.RhGetGcLatencyMode);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhSetGcLatencyMode", System_Runtime_RuntimeImports.RhSetGcLatencyMode);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhIsServerGc", System_Runtime_RuntimeImports.RhIsServerGc);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetGcTotalMemory", System_Runtime_RuntimeImports.RhGetGcTotalMemory);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetLohCompactionMode", System_Runtime_RuntimeImports.RhGetLohCompactionMode);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhSetLohCompactionMode", System_Runtime_RuntimeImports.RhSetLohCompactionMode);
            // Handle operations: allocating normal, dependent and variable handles, then freeing,
            // reading, writing and comparing-and-exchanging them. A handle allocated through one
            // hook is later passed to the others, so these entries form one set.
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleAlloc", System_Runtime_RuntimeImports.RhHandleAlloc);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleAllocDependent", System_Runtime_RuntimeImports.RhHandleAllocDependent);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleAllocVariable", System_Runtime_RuntimeImports.RhHandleAllocVariable);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleFree", System_Runtime_RuntimeImports.RhHandleFree);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleGet", System_Runtime_RuntimeImports.RhHandleGet);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleGetDependent", System_Runtime_RuntimeImports.RhHandleGetDependent);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleSet", System_Runtime_RuntimeImports.RhHandleSet);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleSetDependentSecondary", System_Runtime_RuntimeImports.RhHandleSetDependentSecondary);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleGetVariableType", System_Runtime_RuntimeImports.RhHandleGetVariableType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleSetVariableType", System_Runtime_RuntimeImports.RhHandleSetVariableType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHandleCompareExchangeVariableType", System_Runtime_RuntimeImports.RhHandleCompareExchangeVariableType);
            // Type-cast and type-identity checks, followed by object and array allocation, boxing,
            // unboxing and cloning.
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhTypeCast_AreTypesEquivalent", System_Runtime_RuntimeImports.RhTypeCast_AreTypesEquivalent);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhTypeCast_AreTypesAssignable", System_Runtime_RuntimeImports.RhTypeCast_AreTypesAssignable);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetEETypeHash", System_Runtime_RuntimeImports.RhGetEETypeHash);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhTypeCast_CheckArrayStore", System_Runtime_RuntimeImports.RhTypeCast_CheckArrayStore);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhTypeCast_IsInstanceOf", System_Runtime_RuntimeImports.RhTypeCast_IsInstanceOf);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhTypeCast_IsInstanceOfClass", System_Runtime_RuntimeImports.RhTypeCast_IsInstanceOfClass);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhTypeCast_IsInstanceOfInterface", System_Runtime_RuntimeImports.RhTypeCast_IsInstanceOfInterface);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhNewObject", System_Runtime_RuntimeImports.RhNewObject);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhNewArray", System_Runtime_RuntimeImports.RhNewArray);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhNewArrayAsString", System_Runtime_RuntimeImports.RhNewArrayAsString);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhCanUnloadModule", System_Runtime_RuntimeImports.RhCanUnloadModule);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhBox", System_Runtime_RuntimeImports.RhBox);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhUnbox", System_Runtime_RuntimeImports.RhUnbox);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhMemberwiseClone", System_Runtime_RuntimeImports.RhMemberwiseClone);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhSpinWait", System_Runtime_RuntimeImports.RhSpinWait);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhYield", System_Runtime_RuntimeImports.RhYield);
            // Type-shape queries on runtime type handles: classification, value-type and array
            // tests, sizes, element and nullable types, base types and interfaces.
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetEETypeClassification", System_Runtime_RuntimeImports.RhGetEETypeClassification);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhIsValueType", System_Runtime_RuntimeImports.RhIsValueType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhIsArray", System_Runtime_RuntimeImports.RhIsArray);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhIsString", System_Runtime_RuntimeImports.RhIsString);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHasReferenceFields", System_Runtime_RuntimeImports.RhHasReferenceFields);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetCorElementType", System_Runtime_RuntimeImports.RhGetCorElementType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetValueTypeSize", System_Runtime_RuntimeImports.RhGetValueTypeSize);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhIsNullable", System_Runtime_RuntimeImports.RhIsNullable);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetNullableType", System_Runtime_RuntimeImports.RhGetNullableType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetArrayElementType", System_Runtime_RuntimeImports.RhGetArrayElementType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetComponentSize", System_Runtime_RuntimeImports.RhGetComponentSize);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetNonArrayBaseType", System_Runtime_RuntimeImports.RhGetNonArrayBaseType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetNumInterfaces", System_Runtime_RuntimeImports.RhGetNumInterfaces);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetInterface", System_Runtime_RuntimeImports.RhGetInterface);
            // Shutdown state, GC callout and ref-counted handle callback registration, and module,
            // blob and static-field address lookups.
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhEnableShutdownFinalization", System_Runtime_RuntimeImports.RhEnableShutdownFinalization);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhHasShutdownStarted", System_Runtime_RuntimeImports.RhHasShutdownStarted);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhRegisterGcCallout", System_Runtime_RuntimeImports.RhRegisterGcCallout);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhUnregisterGcCallout", System_Runtime_RuntimeImports.RhUnregisterGcCallout);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhRegisterRefCountedHandleCallback", System_Runtime_RuntimeImports.RhRegisterRefCountedHandleCallback);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhUnregisterRefCountedHandleCallback", System_Runtime_RuntimeImports.RhUnregisterRefCountedHandleCallback);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhIsPromoted", System_Runtime_RuntimeImports.RhIsPromoted);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhFindBlob", System_Runtime_RuntimeImports.RhFindBlob);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetLoadedModules", System_Runtime_RuntimeImports.RhGetLoadedModules);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetModuleFromEEType", System_Runtime_RuntimeImports.RhGetModuleFromEEType);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetStaticFieldAddress", System_Runtime_RuntimeImports.RhGetStaticFieldAddress);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "RhGetThreadStaticFieldAddress", System_Runtime_RuntimeImports.RhGetThreadStaticFieldAddress);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "GetModuleFileNameAndBaseFromIP", System_Runtime_RuntimeImports.GetModuleFileNameAndBaseFromIP);
            // C runtime math routines, which are also matched under the RuntimeImports type name.
            // Each maps to a handler with the identical name.
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "_copysign", System_Runtime_RuntimeImports._copysign);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "floor", System_Runtime_RuntimeImports.floor);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "fmod", System_Runtime_RuntimeImports.fmod);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "pow", System_Runtime_RuntimeImports.pow);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "sqrt", System_Runtime_RuntimeImports.sqrt);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "ceil", System_Runtime_RuntimeImports.ceil);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "cos", System_Runtime_RuntimeImports.cos);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "sin", System_Runtime_RuntimeImports.sin);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "tan", System_Runtime_RuntimeImports.tan);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "cosh", System_Runtime_RuntimeImports.cosh);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "sinh", System_Runtime_RuntimeImports.sinh);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "tanh", System_Runtime_RuntimeImports.tanh);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "acos", System_Runtime_RuntimeImports.acos);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "asin", System_Runtime_RuntimeImports.asin);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "atan", System_Runtime_RuntimeImports.atan);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "atan2", System_Runtime_RuntimeImports.atan2);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "log", System_Runtime_RuntimeImports.log);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "log10", System_Runtime_RuntimeImports.log10);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "exp", System_Runtime_RuntimeImports.exp);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "modf", System_Runtime_RuntimeImports.modf);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "_ecvt_s", System_Runtime_RuntimeImports._ecvt_s);
            // Memory moves and array copying close the RuntimeImports group.
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "memmove", System_Runtime_RuntimeImports.memmove);
            yield return new MethodHookDescriptor(null, "System.Runtime.RuntimeImports", "TryArrayCopy", System_Runtime_RuntimeImports.TryArrayCopy);
            // Resource-string lookup on System.SR, again with no assembly name given.
            yield return new MethodHookDescriptor(null, "System.SR", "GetResourceString", System_SR.GetResourceString);
            // One of the few entries that names an assembly, so the match is limited to that
            // assembly. The handler is bound to the method named in the third argument.
            yield return new MethodHookDescriptor("Reflection.Execution", "Internal.Reflection.Execution.PayForPlayExperience.MissingMetadataExceptionCreator",
                                                  "ToDisplayStringIfAvailable", Internal_Reflection_Execution_PayForPlayExperience_MissingMetadataExceptionCreator.GetTypeHandleIfAvailable);
            // This entry and the next hook two methods of the same visualizer host type. Each
            // method gets its own handler.
            yield return new MethodHookDescriptor("Microsoft.VisualStudio.DebuggerVisualizers", "Microsoft.VisualStudio.DebuggerVisualizers.DebugViewerShim.DebugeeHost",
                                                  "CreateNonVisualProxyConstructorInternal", DebuggerVisualizers_DebugViewerShim_DebugeeHost.CreateNonVisualProxyConstructorInternal);
            yield return new MethodHookDescriptor("Microsoft.VisualStudio.DebuggerVisualizers", "Microsoft.VisualStudio.DebuggerVisualizers.DebugViewerShim.DebugeeHost",
                                                  "CreateNonVisualProxyObjectInternal", DebuggerVisualizers_DebugViewerShim_DebugeeHost.CreateNonVisualProxyObjectInternal);
            // Hook for the delegate method of this name on System.Delegate, which is used when a
            // function pointer is formatted.
            yield return new MethodHookDescriptor(null, "System.Delegate", "DebuggerFunctionPointerFormattingHook", System_Delegate.DebuggerFunctionPointerFormattingHook);
        }

        /// <summary>
        /// Builds the layout object from three inputs: the debugger's CLR runtime instance, the
        /// ICorDebug process and the type itself. The cast to VSGlobalContext throws
        /// InvalidCastException if the resolver's global context is of any other type.
        /// </summary>
        public IObjectLayout GetObjectLayout(Type type)
        {
            var resolver = DebuggerHost.Plumbing.GetAssemblyResolver(type);
            var runtime = resolver.GetDkmClrRuntimeInstance();
            var corProcess = ((VSGlobalContext)resolver.GlobalContext).CorProcess;
            return new ClrNcObjectLayout(runtime, corProcess, type);
        }

        /// <summary>
        /// Wraps the method in a slot without resolving any address.
        /// TryResolveFunctionPointerDestination checks for this slot type first and reads the
        /// method back from it, so the address lookup below is skipped.
        /// </summary>
        public Slot GetSlotForRuntimeMethodHandle(IHost host, MethodBase method)
        {
            return new ClrNcRuntimeFunctionSlot(host, method);
        }

        /// <summary>
        /// Returns null when no loaded module of the native-compilation type holds the address, or
        /// when the debugger cannot map it. Throws when a module is found but is unknown to the
        /// resolver. The cast means typeUniverse must be an AssemblyResolver, or
        /// InvalidCastException is thrown.
        /// </summary>
        public static MethodBase ResolveFunctionPointer(ITypeUniverse typeUniverse, IntPtr functionPointer)
        {
            var resolver = (AssemblyResolver)typeUniverse;
            var runtime = resolver.GetDkmClrRuntimeInstance();
            DkmClrNcContainerModuleInstance nativeModule = null;
            // Linear scan of module instances, where the first module whose range holds the
            // pointer wins. The range is half-open. For example, with base 0x10000000 and size
            // 0x2000, the address 0x10001FFF matches but 0x10002000 does not.
            foreach (var module in runtime.GetModuleInstances())
            {
                var nativeCompilationModule = module as DkmClrNcContainerModuleInstance;
                if (nativeCompilationModule != null
                    && nativeCompilationModule.BaseAddress <= (ulong)functionPointer
                    && nativeCompilationModule.BaseAddress + nativeCompilationModule.Size > (ulong)functionPointer)
                {
                    nativeModule = nativeCompilationModule;
                    break;
                }
            }

            // Stays null unless the debugger callback below reports success. That null then makes
            // the method return null.
            DkmClrNcInstructionAddress ncInstructionAddress = null;

            if (nativeModule != null)
            {
                // Kept outside the try block so the finally block can tell whether the work list
                // finished (variable set to null) or was left partway through (still set).
                DkmWorkList workList = null;

                try
                {
                    workList = DkmWorkList.Create(null);
                    // Offset of the pointer within the module. For example, 0x10001234 in a module
                    // based at 0x10000000 gives 0x1234. The range check above keeps the difference
                    // non-negative and below the module size, so it fits in a uint.
                    var rva = (uint)((long)functionPointer - (long)nativeModule.BaseAddress);
                    // On ARM, clear the low bit of the rva.
                    if (runtime.Process.SystemInformation.ProcessorArchitecture == DkmProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                    {
                        // ARM Thumb code addresses carry the instruction-set mode in bit 0, so the
                        // real instruction offset is the value with that bit cleared. For example,
                        // 0x1235 becomes 0x1234.
                        rva &= ~(uint)0x1;
                    }
                    // The callback records the address only when the error code is 0. Any failure
                    // leaves ncInstructionAddress null, so the method returns null instead of
                    // throwing.
                    nativeModule.CreateInstructionAddressFromRva(workList, rva, asyncResult =>
                        {
                            if (asyncResult.ErrorCode == 0)
                            {
                                ncInstructionAddress = asyncResult.InstructionAddress;
                            }
                        });
                    // ncInstructionAddress is read after Execute returns. The code therefore
                    // depends on the callback having run by then.
                    workList.Execute();
                    // Clearing the variable marks success, so the finally block does not cancel a
                    // completed list. If CreateInstructionAddressFromRva or Execute throws, the
                    // list is still set and gets cancelled.
                    workList = null;
                }
                finally
                {
                    if (workList != null)
                    {
                        workList.Cancel();
                    }
                }
            }

            MethodBase result = null;
            if (ncInstructionAddress != null)
            {
                // The module is looked up by its MVID. A module that the address lookup found but
                // the resolver does not know is treated as an interpreter error, not as an
                // unresolved pointer.
                var corModule = resolver.TryGetCorModule(ncInstructionAddress.ModuleInstance.Mvid);
                if (corModule == null)
                {
                    throw new AssertedInterpreterExecutionException("Invalid module");
                }
                // The debugger's method id carries a metadata token. That token is resolved in the
                // module's metadata to give the returned MethodBase.
                result = resolver.ResolveModule(corModule).ResolveMethod(ncInstructionAddress.MethodId.Token);
            }
            return result;
        }

        /// <summary>
        /// Returns the target method of a function-pointer slot, or null when it cannot be resolved
        /// or when the target is an open generic.
        /// </summary>
        public MethodBase TryResolveFunctionPointerDestination(Slot functionPointerSlot)
        {
            var functionPointerAsPrimitive = functionPointerSlot as ClrNcRuntimeFunctionSlot;
            // Slots made by GetSlotForRuntimeMethodHandle already hold their method, so no address
            // decoding or module search is needed.
            if (functionPointerAsPrimitive != null) return functionPointerAsPrimitive.GetMethodWorker();
            // Any other slot is read as a raw address and goes through the module range search and
            // debugger lookup.
            var functionPointer = SlotDecoder.GetAsIntPtr(functionPointerSlot);
            var result = ResolveFunctionPointer(functionPointerSlot.TypeUniverse, functionPointer);

            // Function pointers to open generic methods or methods of open generic types are not resolved.
            if (result != null)
            {
                if (result.IsGenericMethodDefinition)
                {
                    // A null result here cannot be told apart from an address that failed to
                    // resolve.
                    result = null;
                }
                else if (result.DeclaringType != null && result.DeclaringType.IsGenericTypeDefinition)
                {
                    // Same outcome for a method whose declaring type is an open generic
                    // definition. Methods with no declaring type skip this check.
                    result = null;
                }
            }
            return result;
        }
    }
}
