using Microsoft.VisualStudio.Debugger.Metadata;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Reflection.Adds;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Ilrun;
using Contract = Ilrun.Contract;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal static class Hooks
    {
        /// <summary>
        /// Some methods are too difficult to interpret, so we hook and emulate their
        /// behavior artificially. This is particularly for methods that invoke native
        /// code, such as Assert and GetObjectValue, and for methods that depend on
        /// debuggee state, such as GetCurrentThread.
        /// 
        /// You should attempt to reduce the number of hooks as much as possible for
        /// the following reasons:
        /// 
        /// 1) Performance. Invoking a method through interpretation has startup cost
        /// - we have to create a frame, various emulation structures, etc - but once
        /// we've started it executes only 2-3 times slower than native execution,
        /// and given the speed of the computers today this isn't really noticeable.
        /// 
        /// In the case of a hook, if you cannot invoke the native one in the
        /// interpreter, and it is used in VIL, then you must reimplement it by invoking
        /// other methods, which are then necessarily interpreted. Those methods could
        /// have further hooks, requiring more methods, etc. So in one case I found that
        /// my implementation of Debug.Assert was reimplemented in six level, each one
        /// requiring extra overhead. VIL initialization can impose lots of asserts, so
        /// this adds up quick.
        /// 
        /// 2) Fidelity. The best possible environment for debugging is where we
        /// perfectly emulate the managed exeucution of the CLR. Our hooks will
        /// always be approximations of the actual code in mscorlib and the CLR, which
        /// risks execution differences.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        internal static MethodHook GetHookForMethod(MethodBase method)
        {
            Contract.Requires(method != null);

            // Check the auto-generated hooks.
            if (method.Name.Equals("__IsRunningUnderILInterpreter"))
            {
                return IsRunningUnderILInterpreter;
            }

            Type declType = method.DeclaringType;
            if (declType == null)
            {
                return null;
            }

            // Check the methods whose CLR implementations we need to override.
            KnownType declKnownType;
            if (declType.DeclaringType == null && KnownTypeMap.TryGetByName(declType.FullName, out declKnownType))
            {
                switch (declKnownType)
                {
                    case KnownType.Assembly:
                        switch (method.Name)
                        {
                            case "Load":
                            case "LoadWithPartialNameInternal":
                                return System_Reflection_Assembly_Load;

                            case "LoadFrom":
                            case "LoadFile":
                                return System_Reflection_Assembly_LoadFile;
                        }
                        break;

                    case KnownType.Thread:
                        switch (method.Name)
                        {
                            case "Sleep":
                                return DoNothing;

                            case "get_CurrentThread":
                                return GetCurrentThread;

                            case "InternalGetCurrentThread":
                                return InternalGetCurrentThread;

                            case "GetDomain":
                                return GetAppDomainOfCurrentThread;
                        }
                        break;

                    case KnownType.AppDomain:
                        switch (method.Name)
                        {
                            case "GetId":
                                return GetIdOfAppDomain;

                            default:
                                break;
                        }
                        break;

                    case KnownType.Debug:
                        switch (method.Name)
                        {
                            case "Fail":
                                return OnAssertFailed;
                        }
                        break;
                }
            }

            return null;
        }

        static Slot IsRunningUnderILInterpreter(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return vm.SlotFactory.GetSlotForHostObject(true);
        }

        static Slot GetAppDomainOfCurrentThread(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            LocalContext localContext = Plumbing.GetGlobalContext(method).GetLocalContext();

            CorFrame corFrame = localContext.GetActiveFrameNoThrow();
            if (corFrame == null)
            {
                if (localContext.Resolver != null && (localContext.Resolver.AppDomain != null))
                {
                    return AppDomainTracking.GetSlotForAppDomain(localContext.Resolver.AppDomain);
                }

                throw new AssertedInterpreterExecutionException("Can't get app domain for current thread without an ICorDebugFrame");
            }
            else
            {
                return AppDomainTracking.GetSlotForAppDomain(corFrame.AppDomain);
            }
        }

        static Slot GetIdOfAppDomain(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Slot domain = args.This;
            try
            {
                int id = AppDomainTracking.GetIdForAppDomainSlot(domain);

                return Utility.GetSlotForInteger(vm.SlotFactory, id);
            }
            catch (InterpreterExecutionException)
            {
                throw new NativeMethodException(method, false);
            }
        }

        static Slot OnAssertFailed(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Plumbing.GetGlobalContext(method).OnAssertFailed(SlotDecoder.GetAsString(args.Args[0]));
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        static Slot DoNothing(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        static Slot System_Reflection_Assembly_Load(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            string str = SlotDecoder.GetAsString(args.Args[0]);
            AssemblyResolver resolver = (AssemblyResolver)vm.TypeUniverse;

            return Utility.GetSlotForAssembly(vm.SlotFactory, resolver.ResolveAssembly(new AssemblyName(str), true));
        }

        static Slot System_Reflection_Assembly_LoadFile(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            string str = SlotDecoder.GetAsString(args.Args[0]);
            Assembly result = ((AssemblyResolver)vm.TypeUniverse).LoadAssemblyFromFile(str);
            return Utility.GetSlotForAssembly(vm.SlotFactory, result);
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ICorDebug")]
        static Slot InternalGetCurrentThread(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            AssemblyResolver typeUniverse = (AssemblyResolver)vm.TypeUniverse;

            CorThread thread = typeUniverse.GlobalContext.GetLocalContext().ActiveThread;
            if (thread == null)
            {
                throw new AssertedInterpreterExecutionException("Unable to interpret Thread.CurrentThread() because no thread is available");
            }

            ICorValue corValueThread = thread.ThreadVariable;
            if (corValueThread == null)
            {
                throw new InterpreterExecutionException("Unable to get thread object from ICorDebug");
            }

            IntPtr addrThread = new IntPtr((long)corValueThread.Address);
            return Utility.GetSlotForObject(vm.SlotFactory, addrThread);
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ICorDebug")]
        static Slot GetCurrentThread(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            AssemblyResolver typeUniverse = (AssemblyResolver)LmrPlumbing.GetTypeUniverseForMethod(method);

            CorThread thread = typeUniverse.GlobalContext.GetLocalContext().ActiveThread;
            if (thread == null)
            {
                throw new ThreadNotAvailableException(method);
            }

            ICorValue corThread = thread.ThreadVariable;
            if (corThread == null)
            {
                throw new InterpreterExecutionException("Unable to get thread object from ICorDebug");
            }

            if (corThread.CastToReferenceValue().IsNull)
            {
                return new HookedThreadSlot(vm.Host);
            }

            if (typeUniverse.AppDomain.Id != corThread.AppDomain.Id)
            {
                corThread = AgileValueFactory.CreateAgileValue((CorValue)corThread, typeUniverse.AppDomain);
            }

            return corThread.AppDomain.Process.GlobalContext.GetAddressSlotForCorValue(corThread).LoadIndirect();
        }
    }

    internal class HookedThreadSlot : HookedObjectSlot
    {
        internal HookedThreadSlot(IHost host)
            : base(host, host.TypeUniverse.GetKnownType(KnownType.Thread))
        {
            Contract.Requires(host != null);
        }

        // The reason we hook some members is only because interpreting them throws a
        // UnknownDebuggerInformationException, which crashes GetDebuggeeProcessOptions.
        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            switch (method.Name)
            {
                case "get_CurrentCulture":
                    return RealObjectSlot.Create(virtualMachine.Host, CultureInfo.CurrentCulture);
                case "GetCurrentUICultureNoAppX":
                case "get_CurrentUICulture":
                    return RealObjectSlot.Create(virtualMachine.Host, CultureInfo.CurrentUICulture);

                // We hook get_ManagedThreadId because it causes a UnknownDebuggerInformationException when interpreted,
                // since we don't know how to allocate threads. To handle this, we create an OpaqueIntegerSlot, which will
                // cause these exceptions if there are any attempted operations on the slot (like a ComparisonInstruction),
                // but otherwise doesn't mind if the thread id is left uninitialized.
                case "get_ManagedThreadId":
                    var managedThreadIdField = GetTypeX().GetField("m_ManagedThreadId", Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.Instance | Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.Public | Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.NonPublic);
                    if (managedThreadIdField == null)
                    {
                        throw new AssertedInterpreterExecutionException("Can't find field System.Thread.m_ManagedThreadId");
                    }
                    return this.GetField(managedThreadIdField);

                default:
                    return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
            }
        }

        public override Slot GetField(FieldInfo field)
        {
            string fieldName = field.Name;
            if (fieldName == "m_ManagedThreadId")
            {
                if (m_unknownThreadId == null)
                {
                    m_unknownThreadId = new OpaqueIntegerSlot(field.FieldType, new FieldAccessOfHookedObjectSlotException(this, field), Host);
                }

                return m_unknownThreadId;
            }
            else
            {
                return base.GetField(field);
            }
        }

        OpaqueIntegerSlot m_unknownThreadId;
    }
}
