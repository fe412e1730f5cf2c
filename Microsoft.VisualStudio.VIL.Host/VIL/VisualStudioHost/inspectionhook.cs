/*
 * Decides how a method call reached by the interpreter is handled, by returning a slot to use as
 * the call's result or null when no rule applies. Methods declared on the resolver's
 * intrinsic-methods type are dispatched by name in ExecuteIntrinsic, which reads and writes
 * debugger aliases, exceptions and return values, and reports failures as IntrinsicCallException
 * with an error kind. Other calls pass a fixed sequence of checks in TryExecuteMethod that can
 * send them to TryRealFuncEval, which runs the method in the target process. TryRealFuncEval can
 * itself decline by returning null, and it diverts Type.GetTypeFromHandle to
 * Execute_GetTypeFromHandle.
 */
using System;
using System.Reflection.Adds;
using Ilrun;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    static internal class InspectionHook
    {
        /// <summary>
        /// Each check below either ends the call or falls through, so their order decides the
        /// outcome: intrinsics come first, then the func-eval-enabled check, the pseudo-delegate
        /// case, the emulation switch, top-level calls, and finally the namespace and
        /// framework-type rules.
        /// </summary>
        public static Slot TryExecuteMethod(
            LocalContextWrapper lcw,
            VirtualMachine vm,
            Debugger.Metadata.MethodBase method,
            CallArgs args)
        {
            var globalContext = (VSGlobalContext)lcw.GlobalContext;
            var declaringType = method.DeclaringType;

            if (declaringType != null)
            {
                var intrinsicMethodsType = lcw.Resolver.GetIntrinsicMethodsType();

                // Intrinsics are dispatched before IsFuncEvalEnabled is tested, so they keep
                // working when function evaluation is disabled.
                if (declaringType.Equals(intrinsicMethodsType))
                {
                    return ExecuteIntrinsic(lcw, vm, method, args);
                }
            }

            // Every non-intrinsic call is rejected here when func eval is off, including calls
            // that later rules would have answered with null.
            if (!lcw.IsFuncEvalEnabled)
            {
                throw new FunctionCallNotSupportedException();
            }

            bool isTopLevelCall = vm.CallStack.Count == 2;
            // The root call is recorded only when the call stack holds exactly two entries; deeper
            // calls leave the recorded value as it is.
            if (isTopLevelCall)
            {
                lcw.ExpressionEvaluatorRootCall = method;
            }

            // If this is an Invoke method on a non-delegate instance, it is likely a pseudolambda.
            // Invoking a pseudolambda results in a pretty opaque exception. We try a real func eval
            // to generate something more readable to the user.
            bool isPseudoDelegateInvoke = false;
            // The declaringType null test must come first because the IsSubclassOf call
            // dereferences it.
            if (declaringType != null
                && String.Equals(method.Name, "Invoke", StringComparison.Ordinal)
                && declaringType.IsSubclassOf(lcw.Resolver.GetKnownType(KnownType.System_MulticastDelegate))
                && !(args.This is DelegateSlot))
            {
                isPseudoDelegateInvoke = true;
            }


            // First, check a few error cases
            bool shouldNotEmulate = !globalContext.ShouldDoRealFuncEval();
            // A pseudo-delegate Invoke never yields null: either a real func eval produces a
            // result, or DelegateFuncEvalException is thrown, including when real func eval is
            // switched off or TryRealFuncEval declines.
            if (isPseudoDelegateInvoke)
            {
                Slot result = null;
                if (!shouldNotEmulate)
                {
                    result = TryRealFuncEval(globalContext, lcw, method, args);
                }
                if (result != null)
                {
                    return result;
                }
                throw new DelegateFuncEvalException();
            }
            if (shouldNotEmulate)
            {
                return null;    // User has disabled emulation
            }
            if (isTopLevelCall)
            {
                // A null from TryRealFuncEval is passed straight back here, so a declined
                // top-level call is treated like any other unhandled call.
                return TryRealFuncEval(globalContext, lcw, method, args);   // Mimic VS
            }

            // Calls whose this is a HookedObjectSlot skip the framework-type redirects below,
            // although the VisualBasic namespace rule still applies to them.
            bool isHooked = args.This is HookedObjectSlot;
            var thisTypeNamespace = declaringType?.Namespace;
            // When the declaring type is null or has no namespace, none of the rules below apply
            // and the method returns null.
            if (thisTypeNamespace != null)
            {
                // Never mimic VB6 related functions and types
                if (thisTypeNamespace.StartsWith("Microsoft.VisualBasic.CompilerServices", StringComparison.Ordinal))
                {
                    return TryRealFuncEval(globalContext, lcw, method, args);
                }

                // Is this a call to a known framework type and NOT a hook target?
                if (!isHooked && Utility.IsKnownOrBuiltInType(declaringType))
                {
                    // Always reemit reflection calls to get real results
                    if (thisTypeNamespace.Equals("System.Reflection", StringComparison.Ordinal))
                    {
                        return TryRealFuncEval(globalContext, lcw, method, args);
                    }

                    // Reemit some additional methods if possible
                    bool shouldRedirectToRealFE = false;

                    // Built-in types are matched by element type: every method on Type is
                    // redirected, on Object only GetType, and on String only
                    // InternalMarvin32HashString; so object.ToString, for example, leaves the flag
                    // false and the call ends with null.
                    if (Utility.IsBuiltInType(declaringType))
                    {
                        // Anything declared on System.Type is reemitted
                        if (Utility.IsBuiltInType(declaringType, CorElementType.Type))
                        {
                            shouldRedirectToRealFE = true;
                        }
                        else if (Utility.IsBuiltInType(declaringType, CorElementType.Object))
                        {
                            shouldRedirectToRealFE = method.Name.Equals("GetType", StringComparison.Ordinal);
                        }
                        else if (Utility.IsBuiltInType(declaringType, CorElementType.String))
                        {
                            shouldRedirectToRealFE = method.Name.Equals("InternalMarvin32HashString", StringComparison.Ordinal);
                        }
                    }
                    else
                    {
                        KnownType knownType;
                        // Non-built-in known types are looked up by full name, where System.Type
                        // redirects only GetId and RuntimeTypeHandle redirects every method; any
                        // other known type keeps the flag false.
                        if (KnownTypeMap.TryGetByName(declaringType.FullName, out knownType))
                        {
                            switch (knownType)
                            {
                                case KnownType.System_Type:
                                    shouldRedirectToRealFE = method.Name.Equals("GetId", StringComparison.Ordinal);
                                    break;
                                case KnownType.System_RuntimeTypeHandle:
                                    shouldRedirectToRealFE = true;
                                    break;
                            }
                        }
                    }

                    if (shouldRedirectToRealFE)
                    {
                        return TryRealFuncEval(globalContext, lcw, method, args);
                    }
                }
            }

            // Null is returned when no rule chose a real func eval.
            return null;
        }

        /// <summary>
        /// Dispatches on the exact method name with an ordinal, case-sensitive switch; each case
        /// checks the argument count before decoding any argument, and a name with no case throws
        /// an assertion exception.
        /// </summary>
        private static Slot ExecuteIntrinsic(
            LocalContextWrapper lcw,
            VirtualMachine vm,
            Debugger.Metadata.MethodBase method,
            CallArgs args)
        {
            var globalContext = (VSGlobalContext)lcw.GlobalContext;
            var methodName = method.Name;

            switch (methodName)
            {
                case "GetException":
                    {
                        // Reads the active thread's current exception; when there is none,
                        // NO_EXCEPTION is reported rather than a null slot being returned.
                        var corException = lcw.ActiveThread.CurrentException;
                        if (corException == null)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.NO_EXCEPTION);
                        }
                        return globalContext.GetSlotForCorValue(corException);
                    }

                case "GetStowedException":
                    {
                        var corException = globalContext.GetManagedStowedExceptionAsCorValue();
                        if (corException == null)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.NO_EXCEPTION);
                        }
                        return globalContext.GetSlotForCorValue(corException);
                    }

                case "CreateVariable":
                    {
                        // Interpret args
                        if (args.Args.Length != 4)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.WRONG_ARG_COUNT);
                        }

                        // Arguments are decoded by position as the variable's type, its alias
                        // name, a GUID signature token and a byte array, so callers must pass them
                        // in that order.
                        var type = SlotDecoder.GetAsType(args.Args[0]);
                        var alias = SlotDecoder.GetAsString(args.Args[1]);
                        var signatureToken = SlotDecoder.GetAsGuid(args.Args[2]);
                        var cpdData = SlotDecoder.GetAsByteArray(args.Args[3]);

                        // Add as a variable
                        var manager = globalContext.DebugAliasManager;

                        // NOTE: this really isn't just a perf test. It's because the underlying method doesn't actually
                        //       allow overwriting existing variables even if the data is of the same type.
                        if (manager.IsAlias(alias))
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.VARIABLE_ALREADY_EXISTS);
                        }
                        manager.CreateVariable(type, alias, signatureToken, cpdData);
                        // Creating the variable produces no value, so the call yields a null slot.
                        return Utility.GetSlotForNull(lcw.SlotFactory);
                    }

                case "GetObjectAtAddress":
                    {
                        // Interpret args
                        if (args.Args.Length != 1)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.WRONG_ARG_COUNT);
                        }

                        // Only CorDebugFailureException, raised while decoding the address,
                        // resolving the app domain or reading the heap object, is turned into
                        // INVALID_OBJECT_ADDRESS; any other exception propagates unchanged.
                        try
                        {
                            ulong address = SlotDecoder.GetAsUInt64(args.Args[0]);
                            var corAppDomain = VSHostUtilities.GetCorAppDomain(globalContext, lcw.AppDomain);
                            return lcw.ActiveThread.Process.GetSlotForHeapObject(address, corAppDomain);
                        }
                        catch (CorDebugFailureException)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.INVALID_OBJECT_ADDRESS);
                        }
                    }

                case "GetObjectByAlias":
                    {
                        // Interpret args
                        if (args.Args.Length != 1)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.WRONG_ARG_COUNT);
                        }
                        var alias = SlotDecoder.GetAsString(args.Args[0]);

                        // Check it
                        var manager = globalContext.DebugAliasManager;
                        if (!manager.IsAlias(alias))
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.INVALID_ALIAS);
                        }
                        var aliasValue = manager.GetAliasValue(alias);
                        // Only value-type aliases that are not already boxed are boxed;
                        // reference-type and already boxed aliases are returned as stored.
                        if (!aliasValue.IsBox && aliasValue.GetTypeX().IsValueType)
                        {
                            aliasValue = Utility.Box(lcw.VM, aliasValue); // Need to box ValueType aliases since they are returned boxed
                        }
                        return aliasValue;
                    }

                case "GetReturnValue":
                    {
                        // Interpret args
                        if (args.Args.Length != 1)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.WRONG_ARG_COUNT);
                        }
                        int returnValueIndex = SlotDecoder.GetAsInt32(args.Args[0]);
                        // The symbol name is built from the index: 0 gives "$returnvalue" and 3
                        // gives "$returnvalue3"; a negative index, a nonzero HRESULT or a null
                        // slot all end in NO_RETURN_VALUE.
                        if (returnValueIndex >= 0)
                        {
                            var returnValueName = "$returnvalue";
                            if (returnValueIndex > 0)
                            {
                                returnValueName += returnValueIndex.ToString();
                            }
                            DkmManagedReturnValueInfo rv;
                            int hr = globalContext.EngineCallback.GetDebuggerCustomSymbol(returnValueName, lcw.InspectionSession, out rv);
                            if (hr == 0)
                            {
                                var resolver = lcw.Resolver;
                                var slot = globalContext.GetSlotForReturnValue(rv, resolver.AppDomain);
                                if (slot != null)
                                {
                                    return slot;
                                }
                            }
                        }
                        throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.NO_RETURN_VALUE);
                    }

                case "GetVariableAddress":
                    {
                        // Interpret args
                        if (args.Args.Length != 1)
                        {
                            throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.WRONG_ARG_COUNT);
                        }
                        var nameSlot = args.Args[0];
                        var name = SlotDecoder.GetAsString(nameSlot);

                        var manager = globalContext.DebugAliasManager;
                        // Throws unless the name is an editable variable, so no slot is created
                        // for built-in aliases or unknown names.
                        VerifyIsEditableVariable(methodName, manager, name);

                        // The result carries the variable's name, the alias manager and the name
                        // slot's host rather than a decoded address value.
                        return new VariableAddressSlot(name, manager, nameSlot.Host);
                    }

                default:
                    throw new AssertedInterpreterExecutionException("Missing implementation for intrinsic method");
            }
        }

        /// <summary>
        /// Passes silently only when the name is a variable; a name that is an alias but not a
        /// variable gives CANNOT_EDIT_OBJECT_ID, and any other name gives INVALID_ALIAS.
        /// </summary>
        private static void VerifyIsEditableVariable(string methodName, DebugAliasManager aliasManager, string name)
        {
            if (!aliasManager.IsVariable(name))
            {
                // $,$hr and $exception are built-in aliases that store transient values
                // created by the debugger host - setting the address of these
                // sneaky objects has no effect, so return an error in that case
                if (aliasManager.IsAlias(name))
                {
                    throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.CANNOT_EDIT_OBJECT_ID);
                }
                else
                {
                    throw new IntrinsicCallException(methodName, InstrinsicCallErrorType.INVALID_ALIAS);
                }
            }
        }

        /// <summary>
        /// Returns null to decline a call; the checks below run in order and any decline happens
        /// before the assert UI is notified or the target process is touched.
        /// </summary>
        private static Slot TryRealFuncEval(VSGlobalContext globalContext, LocalContextWrapper lcw, Debugger.Metadata.MethodBase method, CallArgs args)
        {
            // For array methods, constructors, runtime-added methods and methods with this
            // particular metadata token are never evaluated in the target.
            if (method.DeclaringType.IsArray)
            {
                if (method.IsConstructor ||
                    method is RuntimeAddedMethodInfo ||
                    (method.MetadataToken == 0x06000000))
                {
                    return null;
                }
            }

            // Generic types are compared by their definition's name, so Nullable<int> matches the
            // "System.Nullable`1" case and is declined.
            var declaringTypeGenericDefinitionFullName = method.DeclaringType.IsGenericType ?
                method.DeclaringType.GetGenericTypeDefinition().FullName :
                method.DeclaringType.FullName;

            // Avoid mimic calls from certain types due to known incompatibility
            switch (declaringTypeGenericDefinitionFullName)
            {
                case "System.Nullable`1":
                    return null;

                case "System.String":
                    if (method.IsConstructor)
                    {
                        return null;
                    }
                    break;

                case "System.Type":
                    // GetTypeFromHandle is diverted only when its first argument is a
                    // RuntimeHandleSlot; otherwise it falls through to an ordinary real func eval.
                    if (string.Equals(method.Name, "GetTypeFromHandle", StringComparison.Ordinal))
                    {
                        var handleSlot = args.Args[0] as RuntimeHandleSlot;
                        if (handleSlot != null)
                        {
                            return Execute_GetTypeFromHandle(lcw, handleSlot);
                        }
                    }
                    break;
            }

            // Synthetic methods are declined, and so is any call where this or an argument cannot
            // be marshaled to the target.
            if (CorDebugUtility.IsSyntheticMethod(method) ||
                !CanMarshalArguments(args))
            {
                return null;
            }

            // Notify assert that we are going to do a func eval
            globalContext.NotifyAssertUiControllerOfFuncEval(lcw);

            CorValue corValueResult = RealFuncEval.DoRealFuncEval(method, args);

            // This can be considered a void return
            Slot slotResult;
            // A null result from the target is treated as a void return and becomes a null slot.
            if (corValueResult == null)
            {
                slotResult = Utility.GetSlotForNull(lcw.SlotFactory);
            }
            else
            {
                // This makes a lot of assumption that the return value is an object reference type.
                // That is guaranteed when method.ReturnType is not ByRef nor a value type.
                slotResult = globalContext.GetSlotForCorValue(corValueResult);
                // A boxed result is unboxed only when the declared return type is a value type, or
                // for a constructor when its declaring type is a value type; a method declared to
                // return object whose result is a boxed int stays boxed.
                if (slotResult.IsBox)
                {
                    bool isValueTypeReturnType = false;
                    var mi = method as Debugger.Metadata.MethodInfo;
                    if (mi != null)
                    {
                        isValueTypeReturnType = mi.ReturnType.IsValueType;
                    }
                    else
                    {
                        // The factory method of the given reference valuetype may return the instance
                        var ci = method as Debugger.Metadata.ConstructorInfo;
                        if (ci != null)
                        {
                            isValueTypeReturnType = ci.DeclaringType.IsValueType;
                        }
                    }
                    if (isValueTypeReturnType)
                    {
                        // unbox if the return type (at the time of call the return type might be a value type)
                        slotResult = slotResult.GetUnboxValue();
                    }
                }
            }

            return slotResult;
        }

        /// <summary>
        /// This is tested only when non-null, so static calls need only their arguments to be
        /// marshalable; a call with no this and no arguments returns true.
        /// </summary>
        private static bool CanMarshalArguments(CallArgs args)
        {
            if (args.This != null && !CorValueMarshaler.CanMarshalSlot(args.This))
            {
                return false;
            }

            foreach (var slot in args.Args)
            {
                if (!CorValueMarshaler.CanMarshalSlot(slot))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool MethodHasBody(Debugger.Metadata.MethodBase method)
        {
            return DefaultHostUtility.GetMethodBodyNoThrow(method) != null;
        }

        /// <summary>
        /// Performs Type.GetTypeFromHandle by calling Type.GetType in the target process
        /// </summary>
        private static Slot Execute_GetTypeFromHandle(LocalContextWrapper lcw, RuntimeHandleSlot handleSlot)
        {
            // Synthetic types cannot be named in the target, so null is returned and
            // TryRealFuncEval passes that null to its caller.
            var type = handleSlot.GetTypeWorker();
            var resolver = lcw.Resolver;
            if (CorDebugUtility.IsSyntheticType(type))
            {
                return null;
            }

            // Find Type.GetType(string)
            var stringType = resolver.GetBuiltInType(CorElementType.String);
            // Looks up the Type.GetType overload that takes one string; if the built-in Type has
            // no such method, an assertion exception is thrown.
            var getTypeMethod = resolver.GetBuiltInType(CorElementType.Type).GetMethod("GetType", new Debugger.Metadata.Type[] { stringType });
            if (getTypeMethod == null)
            {
                throw new AssertedInterpreterExecutionException("Can't find Type.GetType method?");
            }

            // Make the call to Type.GetType with the assembly qualified name
            var typeNameSlot = Utility.GetSlotForString(lcw.SlotFactory, type.AssemblyQualifiedName);
            var callArgs = new CallArgs(null, new Slot[] { typeNameSlot });
            var corValue = RealFuncEval.DoRealFuncEval(getTypeMethod, callArgs);
            var typeSlot = lcw.GlobalContext.GetSlotForCorValue(corValue);
            // A null result from the target is returned as it is; otherwise the target's Type
            // object is paired with the debugger-side type in a HybridTypeSlot, which requires the
            // slot to implement ICorValueSlot.
            if (typeSlot.IsNull())
            {
                return typeSlot;
            }
            return (new HybridTypeSlot(((ICorValueSlot)typeSlot).CorValue, type));
        }
    }
}
