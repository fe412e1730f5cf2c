/*
 * Evaluates debugger inspection requests on managed values by running query methods, property
 * getters, ToString, proxy constructors and debuggee-side visualizer methods. Each one runs either
 * in the VIL interpreter (the local context's VirtualMachine) or as a real func-eval in the
 * debuggee through RealFuncEval. Each public entry point opens a LocalContextWrapper for a frame,
 * resolves the member to call, executes it and wraps the resulting Slot in a VilEvaluationResult
 * or an error result. HandleFuncEvalException decides when a failed real func-eval is retried in
 * the interpreter. GetInterpreterExecutionErrorMessage turns interpreter failures into text.
 * Between calls the class keeps only timed-out ToString types and the last step-out task handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Ilrun;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug;
using AD = System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// Holds one global context and its type system, and opens a fresh local context for every
    /// call. Apart from the two collections below, each method works only on its arguments and that
    /// context. Results leave as VilEvaluationResult objects, which carry the frame they came from.
    /// Later calls such as GetArrayElement, Dereference or GetMemberValue use that stored frame to
    /// rebuild a matching local context.
    /// </summary>
    public class VilEvaluationServices
    {
        /// <summary>
        /// Passed to SetEvalInfo by GetDataHelper, TransferDataHelper and
        /// CreateReplacementObjectHelper. It replaces the evaluation timeout of the inspection
        /// context for those visualizer calls only. DisposeHelper and the host creation path do not
        /// set it and keep the timeout they were given.
        /// </summary>
        private const int CustomVisualizerFuncEvalTimeout = 5000;

        private VSGlobalContext m_context;
        /// <summary>
        /// Taken from the context once in the constructor. Every result factory call in this class
        /// receives this instance, so all results share one type system.
        /// </summary>
        private VilTypeSystem m_typeSystem;
        /// <summary>
        /// Handle to the task whose wait-completion notification was last turned on by
        /// SetAsyncStepOutFlag through the get_Task path. The next call to SetAsyncStepOutFlag
        /// first clears the notification on it, disposes it and sets this field back to null. Only
        /// then does it look for a new task, so at most one task carries the flag set by this
        /// class.
        /// </summary>
        private ICorHandleValue m_taskHandleStepOut;
        /// <summary>
        /// Keyed by the runtime type's full name; the stored values are unused nulls.
        /// EvaluateToString adds a type here when its ToString times out, and checks this set
        /// before any other work. Later values of a listed type therefore return null without
        /// running ToString again. No member of this class removes entries, so a type stays skipped
        /// for the life of the instance.
        /// </summary>
        private Dictionary<string, object> m_typesWithTimedOutToStringEval = new Dictionary<string, object>();

        /// <summary>
        /// Both fields are set once here and read by every method afterwards; nothing in this class
        /// reassigns them.
        /// </summary>
        internal VilEvaluationServices(VSGlobalContext context)
        {
            this.m_context = context;
            this.m_typeSystem = context.TypeSystem;
        }

        /// <summary>
        /// Read through the context on every access rather than cached, so it always returns the
        /// manager the context holds at that moment.
        /// </summary>
        internal DebugAliasManager AliasManager
        {
            get { return this.m_context.DebugAliasManager; }
        }

        /// <summary>
        /// Convenience overload that discards the resolved query method. All behavior, including
        /// the error and null returns, is that of the overload below.
        /// </summary>
        public VilEvaluationResult InterpretInspectionQuery(
            DkmInspectionSession inspectionSession,
            DkmWorkList workList,
            DkmEvaluationFlags evalFlags,
            DkmFuncEvalFlags funcEvalFlags,
            uint timeout,
            DkmStackWalkFrame frame,
            Assembly queryAssembly,
            string expression,
            string queryClassName,
            string queryMethodName,
            DkmClrCompilationResultFlags queryCompilationFlags,
            DkmEvaluationResultCategory resultCategory,
            DkmEvaluationResultAccessType accessType,
            DkmEvaluationResultStorageType storageType,
            DkmEvaluationResultTypeModifierFlags typeModifierFlags,
            VilEvaluationResult targetValue,
            Type targetType,
            InspectionQueryUserContext inspectionQueryUserContext,
            out string error)
        {
            MethodInfo unused;
            return InterpretInspectionQuery(
                inspectionSession,
                workList,
                evalFlags,
                funcEvalFlags,
                timeout,
                frame,
                queryAssembly,
                expression,
                queryClassName,
                queryMethodName,
                queryCompilationFlags,
                resultCategory,
                accessType,
                storageType,
                typeModifierFlags,
                targetValue,
                targetType,
                inspectionQueryUserContext,
                out error,
                out unused);
        }

        /// <summary>
        /// Finds queryClassName in queryAssembly, closes its generic parameters, looks up
        /// queryMethodName and runs it. With a targetValue, the method gets that value as its only
        /// argument through ExecuteMethodNoHooks. Without one, it runs as an InspectionFrame over
        /// the stack frame. Returns null with error set when the class or method is missing.
        /// Otherwise it returns a value result, an exception result flagged ExceptionThrown, or an
        /// error result. queryMethod is assigned as soon as the lookup finds it, so callers can
        /// read it even from a failure result.
        /// </summary>
        public VilEvaluationResult InterpretInspectionQuery(
            DkmInspectionSession inspectionSession,
            DkmWorkList workList,
            DkmEvaluationFlags evalFlags,
            DkmFuncEvalFlags funcEvalFlags,
            uint timeout,
            DkmStackWalkFrame frame,
            Assembly queryAssembly,
            string expression,
            string queryClassName,
            string queryMethodName,
            DkmClrCompilationResultFlags queryCompilationFlags,
            DkmEvaluationResultCategory resultCategory,
            DkmEvaluationResultAccessType accessType,
            DkmEvaluationResultStorageType storageType,
            DkmEvaluationResultTypeModifierFlags typeModifierFlags,
            VilEvaluationResult targetValue,
            Type targetType,
            InspectionQueryUserContext inspectionQueryUserContext,
            out string error,
            out MethodInfo queryMethod)
        {
            // Both out parameters are assigned first, so every early return and throw below leaves
            // them defined.
            error = null;
            queryMethod = null;

            // The using block disposes the local context on every exit path, including the early
            // null returns and the retry loop's returns.
            using (LocalContextWrapper frameContext = this.m_context.CreateLocalContext(frame))
            {
                // Set to true only after execution finishes and side effects are flushed or
                // discarded. The finally block passes it to OnEndEvaluation, so exception results
                // and error results are traced as failures.
                bool fSucceeded = false;
                try
                {
                    TraceEvents.Instance.OnBeginEvaluation(frameContext.SequenceNumber, expression);

                    // True only when there is no target value. This is passed to SetEvalInfo
                    // regardless of what evalFlags says about side effects.
                    bool fNoSideEffects = targetValue == null;

                    // Setup EvalInfo
                    frameContext.SetEvalInfo(
                        inspectionSession,
                        workList,
                        evalFlags,
                        funcEvalFlags,
                        timeout,
                        expression,
                        fNoSideEffects);

                    // Interpreting / FuncEval may require us to call the DebugMonitor.  Ensure we don't have any
                    // outstanding debuggee events in this case.
                    if (this.m_context.IsDebuggeeRunning)
                    {
                        this.m_context.OnDebugTargetBreak();
                    }

                    // This call will initialize the VIL's callback and hook for interpretation.  If another thread is
                    // already interpreting this call will not block.
                    EnsureInitialized(frameContext);

                    // Lookup type on which to invoke query
                    Type queryType = queryAssembly.GetType(queryClassName);
                    // A missing class returns null with error set, not an error
                    // VilEvaluationResult. The message is wrapped by FormatInternalError in the
                    // InternalErrorInEE format.
                    if (queryType == null)
                    {
                        error = FormatInternalError(VSHostResources.QueryClassNotFound);
                        return null;
                    }

                    // Get frame information (CorFrame, query method)
                    Slot targetSlot = null;
                    // Stays null except when there is no target and the frame is a return stack
                    // frame. It is then handed to the InspectionFrame that runs the query.
                    AsyncReturnStackFrame asyncData = null;
                    if (targetValue != null)
                    {
                        // A target without a slot cannot be passed as the query's argument, so
                        // this case throws rather than returning an error result.
                        targetSlot = targetValue.Slot;
                        if (targetSlot == null)
                        {
                            throw new InvalidOperationException(
                                "This operation is not supported for null/invalid values");
                        }

                        Type realTargetType;
                        // Generic query classes are bound to the type arguments of targetType, the
                        // declared type passed in, not of the runtime type read from the slot
                        // further down.
                        if (queryType.ContainsGenericParameters)
                        {
                            // A inspection query object that has generic parameters means that we can bind it to the generic parameters of the
                            // target object.

                            Type[] typeArguments = targetType.GetGenericArguments();
                            // Type arguments are bound by position. Example: a targetType
                            // Dictionary<int,string> gives [int, string], so the query class must
                            // have exactly two generic parameters; a class with one parameter
                            // throws.
                            if (typeArguments.Length != queryType.GetGenericArguments().Length)
                            {
                                throw new InvalidOperationException("Generic parameter count for " +
                                                                    "inspection query object type should match the " +
                                                                    "generic parameter count for the target object");
                            }

                            // The closed type replaces queryType, so the method lookup below finds
                            // members of the constructed query class.
                            queryType = queryType.MakeGenericType(typeArguments);
                        }

                        // Searches public and non-public, instance and static members. Unlike the
                        // no-target branch, a generic method definition found here is not closed
                        // over any type arguments.
                        queryMethod = queryType.GetMethod (
                            queryMethodName,
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                        realTargetType = targetSlot.GetTypeX();
                        // Only non-primitive value types get a placeholder. Primitives such as
                        // int, and all reference types, are passed as the slot they already are.
                        if (realTargetType.IsValueType && !realTargetType.IsPrimitive)
                        {
                            // Though the query method expects to see a boxed copy of the object and not the actual
                            // object, we can't intercept calls to the object at this point (hooks are disabled + the
                            // debuggee may still expect to see itself, so we can't just change its DkmClrType).  Instead
                            // we create a placeholder 'blank' valuetype that will eventually be unboxed into a copy of
                            // the real value.
                            targetSlot = new PlaceholderSlot(realTargetType, targetSlot, false);
                        }
                    }
                    else
                    {
                        CorType[] typeParameters = null;
                        int iTypeParam = 0;

                        // For a return stack frame, type arguments come from the engine's async
                        // return data. Otherwise they are read from the active frame, and only
                        // when a generic class or method first needs them.
                        if ((frame.Flags & DkmStackWalkFrameFlags.ReturnStackFrame) != 0)
                        {
                            asyncData = (AsyncReturnStackFrame) m_context.EngineCallback.GetAsyncReturnStackFrame(frame);
                            typeParameters = asyncData.GenericTypeParameters;
                        }

                        // iTypeParam is shared by this loop and the method loop below. The query
                        // class takes the first N frame type parameters and a generic query method
                        // the next M. Example: frame parameters [T0, T1, T2], a class with one
                        // parameter and a method with two bind the class to T0 and the method to
                        // T1 and T2.
                        if (queryType.ContainsGenericParameters)
                        {
                            // The ?? keeps type parameters already taken from async return data;
                            // the active frame is only consulted when none were set.
                            typeParameters = typeParameters ?? frameContext.GetActiveFrame().TypeParameters;
                            int cQueryClassTypeParams = queryType.GetGenericArguments().Length;
                            Type[] typeArguments = new Type[cQueryClassTypeParams];

                            for (int i = 0; i < cQueryClassTypeParams; i++)
                                typeArguments[i] = typeParameters[iTypeParam++].LmrType;

                            queryType = queryType.MakeGenericType(typeArguments);
                        }

                        // We can only query methods that are not themselves generic, or closed generic methods.
                        queryMethod = queryType.GetMethod(
                            queryMethodName,
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);

                        // Only a generic method definition is closed here. A non-generic or
                        // already closed method is used as found, and a null result falls through
                        // to the not-found check below.
                        if (queryMethod != null && queryMethod.IsGenericMethodDefinition)
                        {
                            typeParameters = typeParameters ?? frameContext.GetActiveFrame().TypeParameters;
                            int cTypeParameters = queryMethod.GetGenericArguments().Length;
                            Type[] typeArguments = new Type[cTypeParameters];
                            for (int i = 0; i < cTypeParameters; i++)
                            {
                                typeArguments[i] = typeParameters[iTypeParam++].LmrType;
                            }

                            queryMethod = queryMethod.MakeGenericMethod(typeArguments);
                        }
                    }

                    // Fail if inspection object doesn't implement the appropriate methods for us.
                    if (queryMethod == null)
                    {
                        error = FormatInternalError(VSHostResources.QueryMethodNotFound);
                        return null;
                    }

                    // Tracking is on unless the evaluation asked for no side effects. When it is
                    // off, any recorded side effects are discarded after the query instead of
                    // being flushed.
                    bool fNeedSideEffectTracking = (evalFlags & DkmEvaluationFlags.NoSideEffects) == 0;

                    // cRetries starts at 0. It is not a counter: a FuncEvalException overwrites it
                    // with the HRESULT, and it reaches the result factories as the real func-eval
                    // error code. The loop repeats only when HandleFuncEvalException allows a
                    // retry. Before repeating, real func-eval is disabled and the VM is reset;
                    // every other path returns or throws.
                    for (int cRetries = 0; ; )
                    {
                        // Read inside the loop, so a pass after ResetVM uses whatever VM the
                        // context then holds.
                        VirtualMachine vm = frameContext.VM;
                        DkmEvaluationResultFlags resultFlags = DkmEvaluationResultFlags.None;
                        try
                        {
                            if ((queryCompilationFlags & DkmClrCompilationResultFlags.ReadOnlyResult) != 0)
                            {
                                resultFlags |= DkmEvaluationResultFlags.ReadOnly;
                            }

                            Slot resultSlot;
                            // With a target, CallArgs gets null as its first argument and the
                            // target slot as its single argument. The query method receives the
                            // inspected value as a parameter.
                            if (targetValue != null)
                            {
                                // Execute method
                                CallArgs ca = new CallArgs(null, new Slot[1] { targetSlot });
                                resultSlot = vm.ExecuteMethodNoHooks(
                                    queryMethod,
                                    ca);
                            }
                            else
                            {
                                // Execute inspection frame
                                using (InspectionFrame fakeFrame = new InspectionFrame(queryMethod, frameContext, asyncData))
                                {
                                    // The InspectionFrame is disposed as soon as the query
                                    // returns, before any side effect is flushed or discarded.
                                    resultSlot = vm.ExecuteInspectionQuery(queryMethod, fakeFrame);
                                }
                            }

                            // If there was a side effect, flush it now.  If the flush fails, mark the result and
                            // discard the side effects.
                            if (fNeedSideEffectTracking)
                            {
                                bool fFailedToFlush = false;
                                // A null slot is a void result, so there is nothing to hold while
                                // the flush runs.
                                if (resultSlot == null)
                                {
                                    if (!this.m_context.FlushSideEffects())
                                    {
                                        fFailedToFlush = true;
                                    }
                                }
                                else
                                {
                                    // The result slot is held in a PersistentValue only while
                                    // FlushSideEffects runs. The using block ends before the
                                    // result is wrapped below.
                                    using (PersistentValue.Create(resultSlot))
                                    {
                                        if (!this.m_context.FlushSideEffects())
                                        {
                                            fFailedToFlush = true;
                                        }
                                    }
                                }
                                // A failed flush does not fail the query. The result is still
                                // returned, flagged UnflushedSideEffects, and the pending side
                                // effects are dropped.
                                if (fFailedToFlush)
                                {
                                    resultFlags |= DkmEvaluationResultFlags.UnflushedSideEffects;
                                    this.m_context.DiscardSideEffects();
                                }
                            }
                            else
                            {
                                this.m_context.DiscardSideEffects();
                            }
                            // Set before the result is wrapped. An InterpreterExecutionException
                            // raised while wrapping is caught below and returns an error result,
                            // but success has already been recorded for tracing.
                            fSucceeded = true;

                            // Wrap up query result
                            if (resultSlot == null)
                            {
                                // A void query returns a void result that carries only the
                                // resolver, the frame and the flags.
                                AssemblyResolver resolver = frameContext.Resolver;
                                return VilEvaluationResult.CreateVoid(this.m_typeSystem, resolver, frame, resultFlags);
                            }

                            // The declared type is the query method's return type, not the runtime
                            // type of the slot; the runtime type travels with the slot itself.
                            return VilEvaluationResult.Create(
                                this.m_typeSystem,
                                this.m_typeSystem.GetDkmType(queryMethod.ReturnType),
                                resultSlot,
                                frame,
                                resultFlags,
                                resultCategory,
                                accessType,
                                storageType,
                                typeModifierFlags,
                                cRetries);
                        }
                        catch (RealFuncEvalException rfee)
                        {
                            // The debuggee threw during a real func-eval. Its exception object
                            // becomes the result value, flagged ExceptionThrown. Access, storage
                            // and modifier flags are cleared, whatever the caller passed in.
                            resultFlags |= DkmEvaluationResultFlags.ExceptionThrown;
                            Slot resultSlot = this.m_context.GetSlotForCorValue(rfee.ExceptionObject);
                            return VilEvaluationResult.Create(
                                this.m_typeSystem, 
                                this.m_typeSystem.GetDkmType(queryMethod.ReturnType), 
                                resultSlot,
                                frame, 
                                resultFlags, 
                                resultCategory,
                                DkmEvaluationResultAccessType.None,
                                DkmEvaluationResultStorageType.None,
                                DkmEvaluationResultTypeModifierFlags.None,
                                cRetries);
                        }
                        catch (InterpreterException ie)
                        {
                            // The interpreter raised a managed exception. Its exception slot is
                            // returned exactly like a debuggee exception, with the same cleared
                            // flags.
                            resultFlags |= DkmEvaluationResultFlags.ExceptionThrown;
                            Slot resultSlot = ie.ExceptionSlot;
                            return VilEvaluationResult.Create(
                                this.m_typeSystem,
                                this.m_typeSystem.GetDkmType(queryMethod.ReturnType),
                                resultSlot,
                                frame,
                                resultFlags,
                                resultCategory,
                                DkmEvaluationResultAccessType.None,
                                DkmEvaluationResultStorageType.None,
                                DkmEvaluationResultTypeModifierFlags.None,
                                cRetries);
                        }
                        catch (FuncEvalException fee)
                        {
                            // A func-eval failure after the process has exited is turned into
                            // E_PROCESS_DESTROYED instead of an error value.
                            if (this.m_context.HasProcessExited)
                            {
                                throw new DkmException(DkmExceptionCode.E_PROCESS_DESTROYED);
                            }

                            // From here on cRetries holds the HRESULT. It is used for the trace
                            // message, the error text and the error code stored in the result.
                            cRetries = fee.HResult;
                            bool fRetry;
                            HandleFuncEvalException(cRetries, ref resultFlags, out fRetry);
                            TraceEvents.Instance.OnRealFuncEvalException(
                                frameContext.SequenceNumber,
                                cRetries,
                                GetFuncEvalErrorMessage(cRetries),
                                fRetry);

                            // HandleFuncEvalException refuses a retry for the two timeout codes
                            // and the thread-slip code, and allows it for every other HRESULT.
                            // With a retry, the next pass runs with real func-eval disabled on a
                            // reset VM.
                            if (fRetry)
                            {
                                // Disable real func-eval and retry
                                frameContext.DisableRealFuncEval();
                                frameContext.ResetVM();
                            }
                            else
                            {
                                // Create error value
                                return VilEvaluationResult.CreateError(
                                    this.m_typeSystem,
                                    queryMethod.ReturnType,
                                    GetFuncEvalErrorMessage(cRetries),
                                    frame, 
                                    cRetries, 
                                    resultFlags, 
                                    DkmEvaluationResultCategory.Data);
                            }
                        }
                        catch (InterpreterExecutionException iee)
                        {
                            // Interpreter failures inside the loop become an error result whose
                            // text comes from GetInterpreterExecutionErrorMessage. The current
                            // cRetries is passed along, so an earlier func-eval HRESULT can shape
                            // the message. The returned flags are None, and error is also set.
                            TraceEvents.Instance.OnEmulatorException(frameContext.SequenceNumber, iee);
                            error = GetInterpreterExecutionErrorMessage(
                                frameContext,
                                frame.Thread,
                                cRetries,
                                iee,
                                inspectionQueryUserContext);
                            return VilEvaluationResult.CreateError(
                                this.m_typeSystem,
                                queryMethod.ReturnType,
                                error,
                                frame,
                                cRetries,
                                DkmEvaluationResultFlags.None,
                                DkmEvaluationResultCategory.Data);
                        }
                    }
                }
                catch (InterpreterExecutionException iee)
                {
                    // Handles InterpreterExecutionException raised before the retry loop starts,
                    // for example during setup or type binding. The error result has no type and a
                    // zero error code, and the user context is still passed so telemetry can tell
                    // breakpoint conditions apart.
                    error = GetInterpreterExecutionErrorMessage(
                        frameContext,
                        frame.Thread,
                        0,
                        iee,
                        inspectionQueryUserContext);
                    return VilEvaluationResult.CreateError(
                        this.m_typeSystem,
                        null,
                        error,
                        frame,
                        0,
                        DkmEvaluationResultFlags.None,
                        DkmEvaluationResultCategory.Data);
                }
                finally
                {
                    // Runs on every exit, closing the OnBeginEvaluation event opened above under
                    // the same sequence number.
                    TraceEvents.Instance.OnEndEvaluation(frameContext.SequenceNumber, fSucceeded);
                }
            }
        }

        /// <summary>
        /// Produces raw bytes for a value. A null constant gives IntPtr.Size zero bytes. A
        /// reference gives the bytes of its HeapValueTracker id. A pointer or native-size integer
        /// gives its integer bytes, a struct its encoded bytes, and any other primitive its value
        /// bytes. A byref is followed one level first; anything that cannot be encoded throws
        /// InvalidOperationException.
        /// </summary>
        public byte[] GetBytesForEvalResult(VilEvaluationResult evalResult)
        {
            // Special case null values (constants)
            if (evalResult.IsNull)
            {
                // Example: with an 8-byte IntPtr this returns eight zero bytes. No local context
                // is created for this case.
                return new byte[IntPtr.Size];
            }

            using (CreateLocalContext(evalResult))
            {
                Slot valueSlot = evalResult.Slot;

                Type slotType = valueSlot.GetTypeX();
                // Only one level of indirection is removed. A byref that still yields a byref
                // reaches the ELEMENT_TYPE_BYREF case and throws.
                if (slotType.IsByRef)
                {
                    valueSlot = valueSlot.LoadIndirect();
                    slotType = valueSlot.GetTypeX();
                }

                AD::CorElementType cet = Utility.GetRawElementType(slotType);
                switch (cet)
                {
                    case AD::CorElementType.ELEMENT_TYPE_BYREF:
                        throw new InvalidOperationException();

                    case AD::CorElementType.ELEMENT_TYPE_STRING:
                    case AD::CorElementType.ELEMENT_TYPE_CLASS:
                    case AD::CorElementType.ELEMENT_TYPE_ARRAY:
                    case AD::CorElementType.ELEMENT_TYPE_SZARRAY:
                    {
                        // References are identified by an id from HeapValueTracker rather than by
                        // their contents. A slot that is not an ICorValueSlot, or has no heap
                        // value, falls through to the throw after this block.
                        ICorValueSlot cvs = valueSlot as ICorValueSlot;
                        ICorHeapValue chv = cvs != null ? cvs.CorValue.CastToHeapValue() : null;
                        if (chv != null)
                        {
                            return BitConverter.GetBytes(m_context.HeapValueTracker.GetOrCreateValueId(chv));
                        }
                    }

                        throw new InvalidOperationException();

                    case AD::CorElementType.ELEMENT_TYPE_PTR:
                    case AD::CorElementType.ELEMENT_TYPE_I:
                    case AD::CorElementType.ELEMENT_TYPE_U:
                        // Pointers and native-size integers are first converted to ELEMENT_TYPE_I
                        // so they share one byte layout. A conversion whose type maps to no
                        // primitive throws.
                        Slot integerValue = ((DefaultSlot) valueSlot).ConvertToInteger(
                            AD::CorElementType.ELEMENT_TYPE_I);
                        if (PrimitiveImpl.GetPrimitiveTypeFromTypeX(integerValue.GetTypeX()) == PrimitiveType.TYPE_UNUSED)
                        {
                            throw new InvalidOperationException();
                        }
                        return PrimitiveImpl.GetBytes(SlotDecoder.GetAsPrimitive(integerValue));

                    case AD::CorElementType.ELEMENT_TYPE_VALUETYPE:
                        // Structs are encoded as a whole by SlotDecoder rather than field by field
                        // here.
                        return SlotDecoder.GetBytes(valueSlot);

                    default:
                        // Should be primitive, only valuetypes left are covered above.
                        return Utility.GetBytesForPrimitiveSlot(valueSlot);
                }
            }
        }

        /// <summary>
        /// Reads one element of an array value at the given indices. The element type comes from
        /// the value's declared type, falling back to System.Object when that type has no element
        /// type. Interpreter failures become an error result typed with that element type; a null
        /// array throws instead.
        /// </summary>
        public VilEvaluationResult GetArrayElement(VilEvaluationResult result, int[] indices)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(result))
            {
                Type arrayEltType = null;
                try
                {
                    Slot valueSlot = result.Slot;
                    // A missing or null array throws rather than returning an error result. The
                    // catch below only covers failures while reading the element.
                    if (valueSlot == null || valueSlot.IsNull())
                    {
                        throw new InvalidOperationException(
                            "GetArrayElement cannot be used on this evaluation result");
                    }

                    arrayEltType = this.m_typeSystem.GetLmrTypeInternal(result.DeclaredType).GetElementType();
                    if (arrayEltType == null)
                    {
                        // Example: a value declared as object that holds an int[] has no element
                        // type on its declared type, so the element result is declared as
                        // System.Object.
                        arrayEltType = lcw.Resolver.GetSystemAssembly().GetType("System.Object");
                    }

                    return VilEvaluationResult.Create(
                        this.m_typeSystem,
                        (arrayEltType != null) ? this.m_typeSystem.GetDkmType(arrayEltType) : null,
                        valueSlot.GetElement(indices),
                        result.Frame,
                        DkmEvaluationResultFlags.None,
                        DkmEvaluationResultCategory.Data,
                        DkmEvaluationResultAccessType.None,
                        DkmEvaluationResultStorageType.None,
                        DkmEvaluationResultTypeModifierFlags.None,
                        0);
                }
                catch (InterpreterExecutionException iee)
                {
                    string error = GetInterpreterExecutionErrorMessage(
                        lcw,
                        result.Frame.Thread,
                        0,
                        iee,
                        InspectionQueryUserContext.Unknown);
                    return VilEvaluationResult.CreateError(
                        this.m_typeSystem,
                        arrayEltType,
                        error,
                        result.Frame,
                        0,
                        DkmEvaluationResultFlags.None,
                        DkmEvaluationResultCategory.Data);
                }
            }
        }

        /// <summary>
        /// This overload applies the inspection context's evaluation settings through SetEvalInfo.
        /// The overload below calls SetNewManagedEE instead; both share DereferenceInternal.
        /// </summary>
        public VilEvaluationResult Dereference(VilEvaluationResult result, DkmInspectionContext inspectionContext)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(inspectionContext, result))
            {
                return DereferenceInternal(result, lcw);
            }
        }

        public VilEvaluationResult Dereference(VilEvaluationResult result)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(result))
            {
                return DereferenceInternal(result, lcw);
            }
        }

        /// <summary>
        /// Follows a pointer or byref value one level. The result's declared type is the element
        /// type of the declared pointer type, so a value declared as int* yields a result declared
        /// as int. A null or non-pointer value throws. A failed indirect load in the interpreter
        /// becomes an error result.
        /// </summary>
        private VilEvaluationResult DereferenceInternal(VilEvaluationResult result, LocalContextWrapper lcw)
        {
            if (result.IsNull)
            {
                throw new InvalidOperationException("Cannot dereference invalid value");
            }

            Slot valueSlot = result.Slot;
            if (!valueSlot.GetTypeX().IsPointer && !valueSlot.GetTypeX().IsByRef)
            {
                throw new InvalidOperationException("Expecting a pointer value");
            }

            // Computed before the try so that the error result in the catch can still carry the
            // element type.
            Type eltType = this.m_typeSystem.GetLmrTypeInternal(result.DeclaredType).GetElementType();
            DkmClrType dkmEltType = this.m_typeSystem.GetDkmType(eltType);
            try
            {
                Slot dereferencedSlot = valueSlot.LoadIndirect();

                return VilEvaluationResult.Create(
                    this.m_typeSystem,
                    dkmEltType,
                    dereferencedSlot,
                    result.Frame,
                    DkmEvaluationResultFlags.None,
                    DkmEvaluationResultCategory.Data,
                    DkmEvaluationResultAccessType.None,
                    DkmEvaluationResultStorageType.None,
                    DkmEvaluationResultTypeModifierFlags.None,
                    0);
            }
            catch (InterpreterExecutionException iee)
            {
                string error = GetInterpreterExecutionErrorMessage(
                    lcw,
                    result.Frame.Thread,
                    0,
                    iee,
                    InspectionQueryUserContext.Unknown);
                return VilEvaluationResult.CreateError(
                    this.m_typeSystem,
                    eltType,
                    error,
                    result.Frame,
                    0,
                    DkmEvaluationResultFlags.None,
                    DkmEvaluationResultCategory.Data);
            }
        }

        /// <summary>
        /// Reads a field or property by name. The lookup type is the value's runtime type, or its
        /// declared type when the value is null. A non-empty parentTypeName picks an interface or
        /// base class of that type by ordinal full name. Fields are read directly; properties go
        /// through GetPropertyValue, which may run the getter. Any other memberType throws
        /// ArgumentException.
        /// </summary>
        public VilEvaluationResult GetMemberValue(DkmInspectionContext inspectionContext,
            VilEvaluationResult evalResult, string parentTypeName, MemberTypes memberType, string memberName)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(inspectionContext, evalResult))
            {
                // Find the type that contains the declaration for the requested member
                Type parentType = null;

                // Get the (runtime) type from the existing result, or its declared type.
                Slot evalSlot = evalResult.Slot;
                Type realParentType;
                // A null value is still looked up through its declared type, so static members can
                // be read. Instance members throw later in GetFieldValue or GetPropertyValue.
                if (evalSlot == null || evalSlot.IsNull())
                {
                    DkmClrType declaredType = evalResult.DeclaredType;
                    if (declaredType == null)
                    {
                        throw new InvalidOperationException(
                            "GetMemberValue cannot be used on null evaluation results with no type information");
                    }

                    realParentType = this.m_typeSystem.GetLmrTypeInternal(declaredType);
                }
                else
                {
                    realParentType = evalSlot.GetTypeX();
                }

                // An empty parentTypeName uses the runtime type. Otherwise interfaces are checked
                // first and then the class chain starting at the type itself, all compared by
                // ordinal FullName.
                if (String.IsNullOrEmpty(parentTypeName))
                {
                    // Most common case - use the runtime type
                    parentType = realParentType;
                }
                else
                {
                    // Transparent proxy - find the specific type that is being requested using the declared type of the
                    // result.
                    foreach (Type ii in realParentType.GetInterfaces())
                    {
                        if (String.Equals(ii.FullName, parentTypeName, StringComparison.Ordinal))
                        {
                            parentType = ii;
                            break;
                        }
                    }

                    if (parentType == null)
                    {
                        // The walk starts at realParentType itself, so a name equal to the value's
                        // own type also matches. When nothing matches, the loop leaves
                        // realParentType null.
                        for (; realParentType != null; realParentType = realParentType.BaseType)
                        {
                            if (String.Equals(realParentType.FullName, parentTypeName, StringComparison.Ordinal))
                            {
                                parentType = realParentType;
                                break;
                            }
                        }
                    }

                    // Because the walk above may have consumed realParentType, the fallback
                    // recomputes the value's type from the slot or the declared type.
                    if (parentType == null)
                    {
                        // Couldn't find the type requested by the var.  Give up.
                        parentType = (evalSlot == null || evalSlot.IsNull())
                            ? this.m_typeSystem.GetLmrTypeInternal(evalResult.DeclaredType)
                            : evalSlot.GetTypeX();
                    }
                }

                // Instance and static are both included, so a static member is found by name even
                // when reached through an instance value.
                BindingFlags bindFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

                // Get the appropriate member value
                if (memberType == MemberTypes.Field)
                {
                    // A missing field throws with the field and type names instead of returning an
                    // error result.
                    FieldInfo fieldInfo = parentType.GetField(memberName, bindFlags);
                    if (fieldInfo == null)
                    {
                        throw new InvalidOperationException(
                            String.Format(
                                "Field {0} not found in type {1}",
                                memberName,
                                parentType.FullName));
                    }

                    return GetFieldValue(lcw, evalResult, fieldInfo);
                }
                else if (memberType == MemberTypes.Property)
                {
                    // Only properties whose getter takes no parameters match, so indexers are
                    // never found here. A property with no getter at all is reported as not found.
                    PropertyInfo propInfo = FindPropertyWithGetterByName(parentType, memberName);
                    if (propInfo == null)
                    {
                        throw new InvalidOperationException(
                            String.Format("Property {0} not found in type {1}", memberName, parentType.FullName));

                    }

                    return GetPropertyValue(lcw, evalResult, propInfo, parentType, memberName);
                }

                throw new ArgumentException(
                    "Unsupported value for memberType.  Expecting only MemberTypes.Field or MemberTypes.Property");
            }
        }

        /// <summary>
        /// Builds a result for a field. Literal statics come from metadata constants without
        /// running code. Other statics are read through the host once the declaring type's static
        /// constructor has been ensured. Instance fields are read from the value's slot.
        /// Interpreter failures become an error result typed with the field type.
        /// </summary>
        private VilEvaluationResult GetFieldValue(
            LocalContextWrapper lcw,
            VilEvaluationResult evalResult,
            FieldInfo fieldInfo)
        {
            try
            {
                Slot fieldSlot;
                // Static fields ignore evalResult's slot entirely, so they can be read from a null
                // value.
                if (fieldInfo.IsStatic)
                {
                    if (fieldInfo.IsLiteral)
                    {
                        fieldSlot = Utility.GetSlotForLiteralStaticField(lcw.SlotFactory, fieldInfo);
                    }
                    else
                    {
                        VirtualMachine vm = lcw.VM;
                        IHost host = vm.Host;
                        // The static constructor is ensured before the read, so the field is not
                        // read in its uninitialized state.
                        host.EnsureStaticCtorRun(fieldInfo.DeclaringType, true, vm);
                        fieldSlot = host.ReadStaticField(fieldInfo, vm);
                    }
                }
                else
                {
                    // Only instance fields need a live object; a null value here throws rather
                    // than returning an error result.
                    Slot evalSlot = evalResult.Slot;
                    if (evalSlot == null || evalSlot.IsNull())
                        throw new InvalidOperationException("Cannot read instance field on a null value");

                    fieldSlot = evalSlot.GetField(fieldInfo);
                }

                return VilEvaluationResult.CreateForField(this.m_typeSystem, fieldSlot, fieldInfo, evalResult.Frame);
            }
            catch (InterpreterExecutionException iee)
            {
                string error = GetInterpreterExecutionErrorMessage(
                    lcw,
                    evalResult.Frame.Thread,
                    0,
                    iee,
                    InspectionQueryUserContext.Unknown);
                return VilEvaluationResult.CreateError(
                    this.m_typeSystem,
                    fieldInfo.FieldType,
                    error,
                    evalResult.Frame,
                    0,
                    DkmEvaluationResultFlags.None,
                    DkmEvaluationResultCategory.Data);
            }
        }

        /// <summary>
        /// Runs a property getter and wraps its value. Real func-eval is used when the context
        /// allows it and the this value can exist in the debuggee. Otherwise, or after a retryable
        /// func-eval failure, the interpreter runs the getter. Failures return error results in the
        /// Property category. Tracing begin and end events bracket the call only after the early
        /// checks pass.
        /// </summary>
        private VilEvaluationResult GetPropertyValue(
            LocalContextWrapper lcw,
            VilEvaluationResult evalResult, 
            PropertyInfo propertyInfo, 
            Type parentType, 
            string memberName)
        {
            MethodInfo getMethod = propertyInfo.GetGetMethod(true);
            // When the property declares no getter, the search goes from the declaring type's base
            // class upward. Each level is checked by FindPropertyWithGetterByName, so the nearest
            // ancestor with a parameterless getter of the same name supplies getMethod.
            if (getMethod == null)
            {
                // We are going to walk up the hierarchy till we find a matching property which has a getter. 
                for (Type declaringType = propertyInfo.DeclaringType.BaseType; declaringType != null && getMethod == null; declaringType = declaringType.BaseType)
                {
                    // FWIW, we are not checking for "new" properties and that could cause us some grief.
                    PropertyInfo baseProperty = FindPropertyWithGetterByName(
                        declaringType, 
                        propertyInfo.Name);
                    if (baseProperty != null)
                    {
                        getMethod = baseProperty.GetGetMethod(true);
                    }
                }

                if (getMethod == null)
                {
                    return this.CreateMemberEvalUnsupportedResult(
                        parentType,
                        propertyInfo.PropertyType,
                        memberName,
                        evalResult.Frame);
                }
            }

            // Checked after the getter search, so a property with no getter anywhere reports
            // unsupported even when func-eval is disabled.
            if (!lcw.IsFuncEvalEnabled)
            {
                return VilEvaluationResult.CreateError(
                    this.m_typeSystem,
                    propertyInfo.PropertyType,
                    VSHostResources.ImplictFuncEvalDisabled,
                    evalResult.Frame, 
                    0,
                    DkmEvaluationResultFlags.None,
                    DkmEvaluationResultCategory.Property);
            }

            // Any getter parameter makes the member unsupported, because it is called below with
            // no arguments beyond this.
            if (Utility.GetParameterTypes(getMethod).Length != 0)
            {
                return this.CreateMemberEvalUnsupportedResult(
                    parentType,
                    propertyInfo.PropertyType,
                    memberName,
                    evalResult.Frame);
            }

            // Traced as failed unless a value or exception result is built, including when the
            // interpreter's error path is taken.
            bool fSucceeded = false;
            TraceEvents.Instance.OnBeginExecutePropertyGetter(lcw.SequenceNumber, propertyInfo);
            try
            {
                bool fDoRealFuncEval = false;
                CallArgs callArgs;
                if (getMethod.IsStatic)
                {
                    // A static getter has no this, so only the context decides whether real
                    // func-eval is used.
                    fDoRealFuncEval = this.m_context.ShouldDoRealFuncEval();
                    callArgs = new CallArgs();
                }
                else
                {
                    Slot thisSlot = evalResult.Slot;
                    if (thisSlot == null || thisSlot.IsNull())
                    {
                        throw new InvalidOperationException(
                            "Cannot call non-static property getter on a null value");
                    }

                    // Real func-eval needs a this that exists in the debuggee. A CorValue-backed
                    // slot qualifies directly, and a non-primitive struct slot qualifies only if
                    // CorValueMarshaler can marshal it. Any other slot, including primitives, is
                    // emulated.
                    if (this.m_context.ShouldDoRealFuncEval())
                    {
                        if (thisSlot is ICorValueSlot)
                        {
                            fDoRealFuncEval = true;
                        }
                        else if (parentType.IsValueType && !parentType.IsPrimitive)
                        {
                            fDoRealFuncEval = CorValueMarshaler.CanMarshalSlot(thisSlot);
                        }
                    }

                    callArgs = new CallArgs(thisSlot);
                }

                // Take note of the final property invocation for error reporting
                lcw.ExpressionEvaluatorRootCall = getMethod;

                // Starts from the func-eval error code carried by the parent result. A new real
                // func-eval failure replaces it with that failure's HRESULT.
                int cRetries = evalResult.RealFuncEvalErrorCode;
                DkmEvaluationResultFlags resultFlags;
                string error;
                Slot resultSlot;
                // At most two passes run. A retryable real func-eval failure clears
                // fDoRealFuncEval and loops, and the next pass takes the interpreter path, which
                // always breaks.
                for (; ; )
                {
                    // Reset on each pass so a value or message from a failed real func-eval does
                    // not carry into the interpreter attempt.
                    resultFlags = DkmEvaluationResultFlags.None;
                    error = null;
                    resultSlot = null;
                    if (fDoRealFuncEval)
                    {
                        try
                        {
                            this.m_context.NotifyAssertUiControllerOfFuncEval(lcw);
                            TraceEvents.Instance.OnBeginRealFuncEval(
                                lcw.SequenceNumber, 
                                0, 
                                getMethod);
                            // A successful real func-eval leaves the loop at once with the
                            // debuggee's value, skipping the interpreter.
                            CorValue result = RealFuncEval.DoRealFuncEval(getMethod, callArgs);
                            resultSlot = this.m_context.GetSlotForCorValue(result);
                            break;
                        }
                        catch (FuncEvalException fee)
                        {
                            if (this.m_context.HasProcessExited)
                            {
                                throw new DkmException(DkmExceptionCode.E_PROCESS_DESTROYED);
                            }
                            cRetries = fee.HResult;
                            bool fRetry;
                            HandleFuncEvalException(cRetries, ref resultFlags, out fRetry);
                            TraceEvents.Instance.OnRealFuncEvalException(
                                lcw.SequenceNumber, 
                                cRetries, 
                                GetFuncEvalErrorMessage(cRetries), 
                                fRetry);

                            // The retry path keeps looping without a value. Clearing
                            // fDoRealFuncEval sends the next pass straight to the interpreter on a
                            // reset VM.
                            if (fRetry)
                            {
                                fDoRealFuncEval = false;
                                // Disable real func-eval and retry in the emulator
                                lcw.DisableRealFuncEval();
                                lcw.ResetVM();
                            }
                            else
                            {
                                // Non-retryable codes, which are the timeouts and the thread-slip
                                // code, end the loop with a message chosen by
                                // GetFuncEvalErrorMessage.
                                error = GetFuncEvalErrorMessage(cRetries);
                                break;
                            }
                        }
                        catch (RealFuncEvalException rfee)
                        {
                            // An exception thrown by the getter in the debuggee becomes the value,
                            // flagged ExceptionThrown, and is returned as a normal property
                            // result.
                            resultFlags |= DkmEvaluationResultFlags.ExceptionThrown;
                            CorHandleValue result = rfee.ExceptionObject;
                            resultSlot = this.m_context.GetSlotForCorValue(result);
                            break;
                        }
                    }

                    try
                    {
                        if (getMethod.IsVirtual)
                        {
                            // Use the virtual dispatchresolver to ensure that methodinfo corresponds to the underlying
                            // most derived type to ensure that we get behavior that corresponds to real object instantion.
                            // eg: getMethod could be A.get_P(), but if the instance is of derived class B then eg A.Value
                            // would get the result for B.get_P().
                            getMethod = this.m_context.VirtualDispatchResolver.ResolveVirtual(
                                callArgs.This, getMethod);
                        }

                        VirtualMachine vm = lcw.VM;
                        TraceEvents.Instance.OnEmulatingCall(lcw.SequenceNumber, 0, getMethod);
                        resultSlot = vm.ExecuteMethod(getMethod, callArgs);
                    }
                    catch (InterpreterException ie)
                    {
                        // The interpreted getter threw a managed exception. It becomes the value,
                        // flagged ExceptionThrown, just like a debuggee exception.
                        resultFlags |= DkmEvaluationResultFlags.ExceptionThrown;
                        resultSlot = ie.ExceptionSlot;
                    }
                    catch (InterpreterExecutionException iee)
                    {
                        TraceEvents.Instance.OnEmulatorException(
                            lcw.SequenceNumber, iee);
                        // cRetries still holds any HRESULT from a failed real func-eval pass.
                        // GetInterpreterExecutionErrorMessage can therefore explain why real
                        // func-eval was not used when no more specific message applies.
                        error = GetInterpreterExecutionErrorMessage(
                            lcw,
                            evalResult.Frame.Thread,
                            cRetries, 
                            iee,
                            InspectionQueryUserContext.Unknown);
                    }
                    break;
                }

                if (error != null)
                {
                    return VilEvaluationResult.CreateError(
                        this.m_typeSystem,
                        propertyInfo.PropertyType,
                        error,
                        evalResult.Frame,
                        cRetries,
                        resultFlags,
                        DkmEvaluationResultCategory.Property);
                }

                // Set before wrapping. The catch below resets it, so tracing reports a failure if
                // building the property result throws.
                fSucceeded = true;
                try
                {
                    return VilEvaluationResult.CreateForProperty(
                        resultFlags,
                        cRetries,
                        this.m_typeSystem,
                        resultSlot,
                        propertyInfo,
                        getMethod,
                        evalResult.Frame);
                }
                catch (InterpreterExecutionException iee)
                {
                    fSucceeded = false;
                    error = GetInterpreterExecutionErrorMessage(
                        lcw,
                        evalResult.Frame.Thread,
                        cRetries,
                        iee,
                        InspectionQueryUserContext.Unknown);
                    return VilEvaluationResult.CreateError(
                        this.m_typeSystem,
                        propertyInfo.PropertyType,
                        error,
                        evalResult.Frame,
                        cRetries,
                        resultFlags,
                        DkmEvaluationResultCategory.Property);
                }
            }
            finally
            {
                // Closes the event opened by OnBeginExecutePropertyGetter. Early returns before
                // the try do not reach it, so those paths trace neither event.
                TraceEvents.Instance.OnEndEvaluation(lcw.SequenceNumber, fSucceeded);
            }
        }

        /// <summary>
        /// Scans public and non-public, instance and static properties of type and returns the
        /// first one named exactly name (ordinal) whose getter, public or not, takes no parameters.
        /// Returns null when no such property exists, so both getter-less and indexed properties of
        /// that name are skipped.
        /// </summary>
        private static PropertyInfo FindPropertyWithGetterByName(Type type, string name)
        {
            foreach (PropertyInfo info in type.GetProperties(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
            {
                if (String.Equals(info.Name, name, StringComparison.Ordinal))
                {
                    MethodInfo get = info.GetGetMethod(true);
                    if (get != null && get.GetParameters().Length == 0)
                    {
                        return info;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the text of a type-specific ToString, or null. Null comes back for null values,
        /// types listed as timed out, the NoToString flag, disabled func-eval, types that only
        /// inherit ToString from Object or ValueType, and calls failing with an interpreter or
        /// func-eval exception. A timeout from either real func-eval or the interpreter lists the
        /// type so it is skipped from then on.
        /// </summary>
        public string EvaluateToString(DkmInspectionContext inspectionContext, VilEvaluationResult evalResult)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(inspectionContext, evalResult))
            {
                Slot valueSlot = evalResult.Slot;
                if (valueSlot == null || valueSlot.IsNull())
                {
                    return null;
                }

                // The runtime type, not the declared one, selects both the timeout entry and the
                // ToString override.
                Type realType = valueSlot.GetTypeX();

                // Skip types whose ToString evaluation previously timed out.
                if (m_typesWithTimedOutToStringEval.ContainsKey(realType.FullName)) return null;

                // Stays null on every path that does not finish the call and decode a string.
                string text = null;

                // FormatType flags determine evaluation semantics
                if ((inspectionContext.EvaluationFlags & DkmEvaluationFlags.NoToString) == 0
                    && lcw.IsFuncEvalEnabled)
                {
                    // Find_ToStringMethod stops before Object and ValueType, so a type without its
                    // own override yields null here and no call is made.
                    MethodInfo toString = Find_ToStringMethod(realType, lcw.Resolver);
                    if (toString != null)
                    {
                        try
                        {
                            Slot result;

                            CallArgs callArgs = new CallArgs(valueSlot);

                            // Store the final type/method in the funceval context for error reporting
                            lcw.ExpressionEvaluatorRootCall = toString;

                            // Same rule as for property getters: a CorValue-backed slot, or a
                            // marshalable non-primitive struct, can be called in the debuggee, and
                            // everything else is emulated.
                            bool fDoRealFuncEval = false;
                            if (this.m_context.ShouldDoRealFuncEval())
                            {
                                if (valueSlot is ICorValueSlot)
                                {
                                    fDoRealFuncEval = true;
                                }
                                else if (realType.IsValueType && !realType.IsPrimitive)
                                {
                                    fDoRealFuncEval = CorValueMarshaler.CanMarshalSlot(valueSlot);
                                }
                            }

                            // Runs at most twice. A retryable real func-eval failure switches to
                            // the interpreter, and the interpreter pass always breaks.
                            for (; ; )
                            {
                                if (!fDoRealFuncEval)
                                {
                                    // FormatType may also use side-effect tracker to partially execute
                                    result = lcw.VM.ExecuteMethod(toString, callArgs);
                                    break;
                                }

                                try
                                {
                                    this.m_context.NotifyAssertUiControllerOfFuncEval(lcw);
                                    CorValue resultCorValue =
                                        RealFuncEval.DoRealFuncEval(toString, callArgs);
                                    result = this.m_context.GetSlotForCorValue(resultCorValue);
                                    break;
                                }
                                catch (FuncEvalException cfee)
                                {
                                    if (this.m_context.HasProcessExited)
                                    {
                                        throw new DkmException(DkmExceptionCode.E_PROCESS_DESTROYED);
                                    }
                                    bool fRetryWithoutRealFuncEval;
                                    DkmEvaluationResultFlags resultFlags = DkmEvaluationResultFlags.None;
                                    HandleFuncEvalException(cfee.HResult, ref resultFlags, out fRetryWithoutRealFuncEval);

                                    // The flags filled in by HandleFuncEvalException are discarded
                                    // here; only the retry decision is used.
                                    if (fRetryWithoutRealFuncEval)
                                    {
                                        fDoRealFuncEval = false;
                                        lcw.DisableRealFuncEval();
                                        lcw.ResetVM();
                                    }
                                    else
                                    {
                                        // Timeouts and the thread-slip code are rethrown to the
                                        // catch below. That catch records timeouts and swallows
                                        // every interpreter-family exception.
                                        throw;
                                    }
                                }
                            }

                            // Decoding happens after the loop. A decode failure that derives from
                            // BaseInterpreterException is also swallowed and leaves text null.
                            text = SlotDecoder.GetAsString(result);
                        }
                        catch (BaseInterpreterException biee)
                        {
                            // Only timeouts stop later attempts: the two func-eval timeout codes
                            // that HandleFuncEvalException also refuses to retry, or a
                            // VilTimeoutException from the interpreter. Any other failure leaves
                            // text null but lets the next call for the same type try again.
                            bool reasonToStopEval = false;

                            FuncEvalException funcEvalException = biee as FuncEvalException;
                            if (funcEvalException != null)
                            {
                                // Func-eval timeouts
                                reasonToStopEval = funcEvalException.HResult == 262147 ||
                                                   funcEvalException.HResult == 262148;
                            }
                            else if (biee is VilTimeoutException)
                            {
                                reasonToStopEval = true;
                            }
                            if (reasonToStopEval)
                            {
                                m_typesWithTimedOutToStringEval.Add(realType.FullName, null);
                            }
                        }
                    }
                }

                return text;
            }
        }

        /// <summary>
        /// Builds a proxy object of the given type around a value by handing off to
        /// InstantiateProxyTypeInternal. Null values and open generic proxy types are traced as
        /// expression evaluator errors and thrown. The begin event is traced before the null check,
        /// and fSucceeded comes from the internal call.
        /// </summary>
        public VilEvaluationResult InstantiateProxyType(
            DkmInspectionContext inspectionContext,
            VilEvaluationResult result, 
            DkmClrType type)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(inspectionContext, result))
            {
                Type proxyType = this.m_typeSystem.GetLmrTypeInternal(type);
                bool fSucceeded = false;

                // Traced before any checks, so even the rejected cases below appear under this
                // sequence number.
                TraceEvents.Instance.OnBeginInstantiateTypeProxy(lcw.SequenceNumber, proxyType);

                if (result.IsNull)
                {
                    string message = "InstantiateProxyType cannot be used on this value";
                    TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                    throw new InvalidOperationException(message);
                }
                try
                {
                    Type valueType = result.Slot.GetTypeX();
                    // A generic definition such as Proxy<T> cannot be constructed; the caller must
                    // pass it already closed over type arguments.
                    if (proxyType.IsGenericType && proxyType.IsGenericTypeDefinition)
                    {
                        string message = "Cannot instantiate an unconstructed generic type.";
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                        throw new ArgumentException(message);
                    }

                    return InstantiateProxyTypeInternal(
                        lcw, inspectionContext, result, proxyType, out fSucceeded);
                }
                finally
                {
                    TraceEvents.Instance.OnEndEvaluation(lcw.SequenceNumber, fSucceeded);
                }
            }
        }

        /// <summary>
        /// Builds the dynamic view for a COM object or an IDynamicMetaObjectProvider by
        /// constructing DynamicMetaObjectProviderDebugView from Microsoft.CSharp around the value.
        /// When Microsoft.CSharp is missing or synthetic and real func-eval is possible, it is
        /// first loaded in the debuggee through Assembly.Load. Null is returned, usually after a
        /// traced message, when the system assembly, Microsoft.CSharp or the view type cannot be
        /// found.
        /// </summary>
        public VilEvaluationResult InstantiateDynamicViewProxy(
            DkmInspectionContext inspectionContext,
            VilEvaluationResult dynamicValue)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(inspectionContext, dynamicValue))
            {
                bool fSucceeded = false;

                TraceEvents.Instance.OnBeginInstantiateDynamicViewProxy(lcw.SequenceNumber);
                try
                {
                    Slot valueSlot = dynamicValue.Slot;
                    if (valueSlot == null || valueSlot.IsNull())
                    {
                        string message =
                            "InstantiateDynamicViewProxy cannot be used on null value";
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                        throw new InvalidOperationException(message);
                    }

                    // COM objects are accepted without the interface check; any other value must
                    // implement IDynamicMetaObjectProvider.
                    Type valueType = valueSlot.GetTypeX();
                    if (!valueSlot.IsComObject && valueType.GetInterface("IDynamicMetaObjectProvider") == null)
                    {
                        string message =
                            "InstantiateDynamicViewProxy can only be used on IDynamicMetaObjectProviders or COM objects";
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                        throw new InvalidOperationException(message);
                    }

                    // Attempt to resolve Microsoft.CSharp
                    AssemblyResolver resolver = lcw.Resolver;
                    // Microsoft.CSharp is looked up under the system assembly's identity, so
                    // nothing can be done without it.
                    Assembly mscorlib = resolver.GetSystemAssembly();
                    if (mscorlib == null)
                    {
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, "InstantiateDynamicViewProxy: System assembly is not loaded");
                        return null;
                    }

                    // The probe name copies the system assembly's version, culture and public key,
                    // so the lookup matches a Microsoft.CSharp of the same build as that core
                    // library.
                    AssemblyName mscorlibAN = mscorlib.GetName();
                    AssemblyName unifiedMCorlibAssemblyName = new AssemblyName();
                    // Use the version, culture and public key of the system assembly
                    unifiedMCorlibAssemblyName.Name = "Microsoft.CSharp";
                    unifiedMCorlibAssemblyName.Version = mscorlibAN.Version;
                    unifiedMCorlibAssemblyName.CultureInfo = mscorlibAN.CultureInfo;
                    unifiedMCorlibAssemblyName.SetPublicKey(mscorlibAN.GetPublicKey());

                    Assembly debugViewsAssembly = resolver.TryResolveAssembly(unifiedMCorlibAssemblyName);
                    // A synthetic assembly from the resolver is treated like a missing one here
                    // and triggers the same load attempt.
                    if (debugViewsAssembly == null || resolver.IsSyntheticAssembly(debugViewsAssembly))
                    {
                        if (this.m_context.ShouldDoRealFuncEval())
                        {
                            // try to load the assembly by calling:
                            // Assembly.Load("Microsoft.CSharp, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                            String microsoftCSharpFullName = "Microsoft.CSharp, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

                            // The load call uses the fixed full name in the string above rather
                            // than the probe name. The probe name is used again only to resolve
                            // the assembly after the load.
                            Type assemblyType = resolver.GetKnownType(AD::KnownType.System_Reflection_Assembly);
                            Type stringType = resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_STRING);

                            var loadMethod = assemblyType.GetMethod("Load", BindingFlags.Public | BindingFlags.Static, null, new Type[] { stringType }, null);

                            var args = new CallArgs(null, new Slot[] { Utility.GetSlotForString(lcw.SlotFactory, microsoftCSharpFullName) });

                            try
                            {
                                RealFuncEval.DoRealFuncEval(loadMethod, args);

                                // Resolution runs only after the load func-eval succeeds. Any
                                // interpreter-family failure of the load returns null after
                                // tracing.
                                debugViewsAssembly = resolver.ResolveAssembly(unifiedMCorlibAssemblyName, false /* resolve synthetic */);
                            }
                            catch (BaseInterpreterException)
                            {
                                TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, "Microsoft.CSharp is not loaded and cannot load it");
                                return null;
                            }
                        }
                    }

                    // When real func-eval is not possible, a synthetic Microsoft.CSharp is kept
                    // and used for the type lookup below; only a missing one returns null here.
                    if (debugViewsAssembly == null)
                    {
                        return null;
                    }

                    // The view type is looked up by its full name in whatever assembly was
                    // resolved above.
                    Type proxyType = debugViewsAssembly.GetType("Microsoft.CSharp.RuntimeBinder.DynamicMetaObjectProviderDebugView");
                    if (proxyType == null)
                    {
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, "Unable to find DynamicMetaObjectProviderDebugView type in Microsoft.CSharp");
                        return null;
                    }

                    return InstantiateProxyTypeInternal(
                        lcw, inspectionContext, dynamicValue, proxyType, out fSucceeded);
                }
                finally
                {
                    TraceEvents.Instance.OnEndEvaluation(lcw.SequenceNumber, fSucceeded);
                }
            }
        }

        /// <summary>
        /// Builds the Results View for an enumerable value. It checks that the value is non-null
        /// and implements the given interface, then finds the enumerable debug view type, in its
        /// generic form for a generic interface. That type is closed over the interface's single
        /// type argument and constructed around the value by InstantiateProxyTypeInternal. Invalid
        /// arguments throw; a debug view type that cannot be found returns null after tracing.
        /// </summary>
        public VilEvaluationResult InstantiateResultsViewProxy(
            DkmInspectionContext inspectionContext,
            VilEvaluationResult enumerableValue,
            DkmClrType enumerableInterfaceType)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(inspectionContext, enumerableValue))
            {
                bool fSucceeded = false;

                // The interface is converted before the try, so a conversion failure skips the
                // finally's end event.
                Type interfaceType = this.m_typeSystem.GetLmrTypeInternal(enumerableInterfaceType);

                TraceEvents.Instance.OnBeginInstantiateResultsViewProxy(lcw.SequenceNumber, interfaceType);
                try
                {
                    Slot valueSlot = enumerableValue.Slot;
                    if (valueSlot == null || valueSlot.IsNull())
                    {
                        string message = "InstantiateResultsViewProxy cannot be used on this value";
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                        throw new InvalidOperationException(message);
                    }

                    if (!interfaceType.IsInterface)
                    {
                        string message = "InstantiateResultsViewProxy expects an interface type";
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                        throw new ArgumentException(message, "InterfaceType");
                    }

                    // The runtime type of the value, not its declared type, must implement the
                    // interface.
                    if (!interfaceType.IsAssignableFrom(valueSlot.GetTypeX()))
                    {
                        string message = "InstantiateResultsViewProxy: Enumerable value does not implement requested interface";
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                        throw new InvalidOperationException(message);
                    }

                    AssemblyResolver resolver = lcw.Resolver;
                    Assembly mscorlib = resolver.GetSystemAssembly();
                    if (mscorlib == null)
                    {
                        TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, "InstantiateResultsViewProxy: System assembly is not loaded");
                        return null;
                    }

                    // The first lookup uses whatever the resolver already knows. The explicit
                    // assembly loads below run only when it finds nothing.
                    Type debugViewForgery =
                        resolver.GetKnownTypeNoThrow(interfaceType.IsGenericType ? AD::KnownType.SystemCore_EnumerableDebugViewT : AD::KnownType.SystemCore_EnumerableDebugView);

                    // If we couldn't resolve the EnumerableDebugView, attempt to resolve System.Linq or System.Core
                    // explicitly and look again.
                    if (debugViewForgery == null)
                    {
                        AssemblyName mscorlibAN = mscorlib.GetName();
                        AssemblyName slinqasmName = new AssemblyName();
                        
                        slinqasmName.Name = "System.Linq";
                        slinqasmName.Version = mscorlibAN.Version;
                        slinqasmName.CultureInfo = mscorlibAN.CultureInfo;
                        slinqasmName.SetPublicKey(mscorlibAN.GetPublicKey());
                        // System.Linq is tried first under the system assembly's version, culture
                        // and key. System.Core is resolved under the same identity only when
                        // System.Linq does not resolve. Neither result is checked; the repeated
                        // known-type lookup decides.
                        if (resolver.ResolveAssembly(slinqasmName, false) == null)
                        {
                            AssemblyName system_core_asmName = new AssemblyName();

                            // Use the version, culture and public key of the system assembly
                            system_core_asmName.Name = "System.Core";
                            system_core_asmName.Version = mscorlibAN.Version;
                            system_core_asmName.CultureInfo = mscorlibAN.CultureInfo;
                            system_core_asmName.SetPublicKey(mscorlibAN.GetPublicKey());
                            resolver.ResolveAssembly(system_core_asmName, false);
                        }

                        debugViewForgery =
                            resolver.GetKnownTypeNoThrow(interfaceType.IsGenericType ? AD::KnownType.SystemCore_EnumerableDebugViewT : AD::KnownType.SystemCore_EnumerableDebugView);

                        if (debugViewForgery == null)
                        {
                            TraceEvents.Instance.OnExpressionEvaluatorError(
                                lcw.SequenceNumber, "Unable to find SystemCore_EnumerableDebugView");
                            return null;
                        }
                    }

                    if (interfaceType.IsGenericType)
                    {
                        Type[] genericTypeParameters = interfaceType.GetGenericArguments();
                        // Example: IEnumerable<int> passes and closes the debug view over int. An
                        // interface with two type arguments, or one whose argument is still an
                        // open parameter such as T, throws.
                        if (genericTypeParameters.Length != 1
                            || genericTypeParameters[0].IsGenericParameter
                            || genericTypeParameters[0].IsGenericTypeDefinition)
                        {
                            string message =
                                "InstantiateResultsViewProxy: Expecting interface type with single constructed type parameter";

                            TraceEvents.Instance.OnExpressionEvaluatorError(lcw.SequenceNumber, message);
                            throw new InvalidOperationException(message);
                        }

                        debugViewForgery = debugViewForgery.MakeGenericType(genericTypeParameters);
                    }

                    return InstantiateProxyTypeInternal(
                        lcw, inspectionContext, enumerableValue, debugViewForgery, out fSucceeded);
                }
                finally
                {
                    TraceEvents.Instance.OnEndEvaluation(lcw.SequenceNumber, fSucceeded);
                }
            }
        }

        // Called internally to instantiate the proxy types
        //
        private VilEvaluationResult InstantiateProxyTypeInternal(
            LocalContextWrapper lcw,
            DkmInspectionContext inspectionContext,
            VilEvaluationResult result,
            Type proxyType,
            out bool fSucceeded)
        {
            // Picks the proxy's single-parameter instance constructor whose parameter accepts the
            // value, boxing a struct when that parameter is a reference type. The proxy is built
            // by real func-eval when the value lives in the debuggee and the constructor's type is
            // not synthetic, and in the interpreter otherwise. fSucceeded becomes true only when a
            // proxy object is returned, and callers pass it to their end trace.
            fSucceeded = false;
            // Returning here leaves fSucceeded false, so callers trace the evaluation as failed.
            if (!lcw.IsFuncEvalEnabled)
            {
                return VilEvaluationResult.CreateError(
                    this.m_typeSystem,
                    proxyType,
                    VSHostResources.ImplictFuncEvalDisabled,
                    result.Frame,
                    0,
                    DkmEvaluationResultFlags.None,
                    DkmEvaluationResultCategory.Data);
            }

            string error;

            // Callers have already rejected null values, so the slot is expected to exist here.
            Slot srcSlot = result.Slot;
            Type valueType = srcSlot.GetTypeX();

            bool fBoxEnumerable = false;

            // Every constructor is checked, with no early exit, so a second match is always
            // detected.
            ConstructorInfo ctor = null;
            bool fCtorFound = false;
            foreach (ConstructorInfo cii in proxyType.GetConstructors(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                ParameterInfo[] parameters = cii.GetParameters();
                // Look for a constructor taking 1 argument
                if (parameters.Length == 1)
                {
                    Type paramType = parameters[0].ParameterType;

                    // Example: a proxy with constructors taking IEnumerable and object, given a
                    // List<int>, matches both and returns TypeProxyAmbiguousCtor. Only exactly one
                    // match continues.
                    if (paramType.IsAssignableFrom(valueType))
                    {
                        if (fCtorFound)
                        {
                            // More than one match, we are being overly conservative here though. We know that all
                            // these types will have identical constructors (or at least what we currently use, which is
                            // just IEnumerable) and we can use the first one we see. We potentially need to examine all
                            // constructors though as a short circuit once we find a compatible one would introduce non
                            // determinism based on metadata walk order, which would make debugging really hard in the
                            // future if other ctors are ever added.
                            return VilEvaluationResult.CreateError(
                                    this.m_typeSystem,
                                    proxyType,
                                    VSHostResources.TypeProxyAmbiguousCtor,
                                    result.Frame,
                                    0,
                                    DkmEvaluationResultFlags.None,
                                    DkmEvaluationResultCategory.Data);
                        }

                        ctor = cii;
                        fCtorFound = true;

                        // Example: a struct value passed to a constructor taking object or an
                        // interface needs boxing. A struct parameter receiving a struct value does
                        // not.
                        fBoxEnumerable = !paramType.IsValueType && valueType.IsValueType;
                    }
                }
            }

            if (!fCtorFound)
            {
                return VilEvaluationResult.CreateError(
                    this.m_typeSystem,
                    proxyType,
                    VSHostResources.TypeProxyNoMatchingCtor,
                    result.Frame,
                    0,
                    DkmEvaluationResultFlags.None,
                    DkmEvaluationResultCategory.Data);
            }

            // Boxing happens once, before the loop, so a retry in the interpreter reuses the boxed
            // slot.
            if (fBoxEnumerable)
            {
                srcSlot = Utility.Box(lcw.VM, srcSlot);
            }

            // Stays 0 unless a func-eval failure supplies an HRESULT; it then feeds the error
            // message.
            int cRetries = 0;
            // Recorded so interpreter error messages can name the constructor as the root call.
            lcw.ExpressionEvaluatorRootCall = ctor;

            DkmEvaluationResultFlags resultFlags;
            // Repeats only through the continue after a retryable func-eval failure; every other
            // path returns or throws.
            for (; ; )
            {
                resultFlags = DkmEvaluationResultFlags.None;
                try
                {
                    // All three conditions are checked on every pass. The real func-eval path
                    // needs the context's permission, a debuggee CorValue argument, and a
                    // constructor type that is not synthetic.
                    if (this.m_context.ShouldDoRealFuncEval() &&
                        srcSlot is ICorValueSlot &&
                        !CorDebugUtility.IsSyntheticType(ctor.DeclaringType))
                    {
                        // Unlike the interpreter path below, no object is allocated first: the
                        // constructor's real func-eval itself returns the new proxy.
                        CallArgs funcEvalArgs = new CallArgs(null, new Slot[1] { srcSlot });

                        this.m_context.NotifyAssertUiControllerOfFuncEval(lcw);

                        TraceEvents.Instance.OnBeginRealFuncEval(lcw.SequenceNumber, 0, ctor);

                        CorValue funcEvalResult = RealFuncEval.DoRealFuncEval(ctor, funcEvalArgs);
                        Slot funcEvalResultSlot = this.m_context.GetSlotForCorValue(funcEvalResult);

                        fSucceeded = true;
                        return VilEvaluationResult.Create(
                            this.m_typeSystem,
                            this.m_typeSystem.GetDkmType(proxyType),
                            funcEvalResultSlot,
                            result.Frame,
                            resultFlags,
                            DkmEvaluationResultCategory.Data,
                            DkmEvaluationResultAccessType.None,
                            DkmEvaluationResultStorageType.None,
                            DkmEvaluationResultTypeModifierFlags.None,
                            0);
                    }

                    VirtualMachine vm = lcw.VM;

                    // In the interpreter the object is allocated without running a constructor.
                    // The chosen constructor then runs with that object as this, and the allocated
                    // slot is the result.
                    Slot resultSlot = vm.DirectAllocateObject(proxyType);
                    CallArgs callArgs = new CallArgs(resultSlot, new Slot[1] { srcSlot });

                    TraceEvents.Instance.OnEmulatingCall(lcw.SequenceNumber, 0, ctor);
                    vm.ExecuteMethod(ctor, callArgs);

                    fSucceeded = true;
                    return VilEvaluationResult.Create(
                        this.m_typeSystem,
                        this.m_typeSystem.GetDkmType(proxyType),
                        resultSlot,
                        result.Frame,
                        resultFlags,
                        DkmEvaluationResultCategory.Data,
                        DkmEvaluationResultAccessType.None,
                        DkmEvaluationResultStorageType.None,
                        DkmEvaluationResultTypeModifierFlags.None,
                        0);
                }
                catch (RealFuncEvalException rfee)
                {
                    // The constructor threw in the debuggee. The exception object becomes the
                    // value, flagged ExceptionThrown, and fSucceeded stays false.
                    resultFlags |= DkmEvaluationResultFlags.ExceptionThrown;
                    CorHandleValue exceptionObject = rfee.ExceptionObject;
                    Slot resultSlot = this.m_context.GetSlotForCorValue(exceptionObject);
                    return VilEvaluationResult.Create(
                        this.m_typeSystem, this.m_typeSystem.GetDkmType(proxyType), resultSlot, result.Frame, resultFlags,
                        DkmEvaluationResultCategory.Data,
                        DkmEvaluationResultAccessType.None,
                        DkmEvaluationResultStorageType.None,
                        DkmEvaluationResultTypeModifierFlags.None,
                        0);
                }
                catch (FuncEvalException fee)
                {
                    // A failure after the process has exited is reported as E_PROCESS_DESTROYED
                    // rather than as an error value.
                    if (this.m_context.HasProcessExited)
                    {
                        throw new DkmException(DkmExceptionCode.E_PROCESS_DESTROYED);
                    }

                    cRetries = fee.HResult;
                    bool fRetry;
                    HandleFuncEvalException(cRetries, ref resultFlags, out fRetry);
                    // A retry disables real func-eval and resets the VM before continuing.
                    if (fRetry)
                    {
                        // Disable real func-eval and retry
                        lcw.DisableRealFuncEval();
                        lcw.ResetVM();
                        continue;
                    }

                    // The func-eval message is embedded in the TypeProxyUnableToInstantiate format
                    // rather than returned alone.
                    error = String.Format(
                        VSHostResources.TypeProxyUnableToInstantiate,
                        GetFuncEvalErrorMessage(cRetries));

                    return VilEvaluationResult.CreateError(
                        this.m_typeSystem,
                        proxyType,
                        error,
                        result.Frame,
                        cRetries,
                        resultFlags,
                        DkmEvaluationResultCategory.Data);
                }
                catch (InterpreterException ie)
                {
                    // The interpreted constructor threw a managed exception. Its slot becomes the
                    // value, flagged ExceptionThrown.
                    resultFlags |= DkmEvaluationResultFlags.ExceptionThrown;
                    return VilEvaluationResult.Create(
                        this.m_typeSystem, this.m_typeSystem.GetDkmType(proxyType), ie.ExceptionSlot, result.Frame, resultFlags,
                        DkmEvaluationResultCategory.Data,
                        DkmEvaluationResultAccessType.None,
                        DkmEvaluationResultStorageType.None,
                        DkmEvaluationResultTypeModifierFlags.None,
                        0);
                }
                catch (InterpreterExecutionException iee)
                {
                    // The message may reflect a func-eval HRESULT held in cRetries, but the error
                    // result itself carries code 0.
                    error = String.Format(
                        VSHostResources.TypeProxyUnableToInstantiate,
                        GetInterpreterExecutionErrorMessage(
                            lcw,
                            result.Frame.Thread,
                            cRetries,
                            iee,
                            InspectionQueryUserContext.Unknown));
                    return VilEvaluationResult.CreateError(
                        this.m_typeSystem,
                        proxyType,
                        error,
                        result.Frame,
                        0,
                        DkmEvaluationResultFlags.None,
                        DkmEvaluationResultCategory.Data);
                }
            }
        }

        /// <summary>
        /// Returns the active thread's current exception, declared as System.Exception, or null
        /// when the thread has none. Interpreter failures become an error result with the same
        /// fallback type.
        /// </summary>
        public VilEvaluationResult GetCurrentException(DkmStackWalkFrame frame)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(frame))
            {
                // Fall back type
                Type type = lcw.Resolver.GetKnownType(AD::KnownType.System_Exception);
                
                try
                {
                    // Read from the local context's active thread, which corresponds to frame.
                    CorValue valueCor = lcw.ActiveThread.CurrentException;
                    if (valueCor == null)
                    {
                        return null;
                    }
                    // The runtime exception type travels with the slot; only the declared type is
                    // System.Exception.
                    Slot resultSlot = this.m_context.GetSlotForCorValue(valueCor);

                    return VilEvaluationResult.Create(
                        this.m_typeSystem,
                        (type != null) ? this.m_typeSystem.GetDkmType(type) : null,
                        resultSlot,
                        frame,
                        DkmEvaluationResultFlags.None,
                        DkmEvaluationResultCategory.Data,
                        DkmEvaluationResultAccessType.None,
                        DkmEvaluationResultStorageType.None,
                        DkmEvaluationResultTypeModifierFlags.None,
                        0);
                }
                catch (InterpreterExecutionException iee)
                {
                    string error = GetInterpreterExecutionErrorMessage(
                        lcw,
                        frame.Thread,
                        0,
                        iee,
                        InspectionQueryUserContext.Unknown);
                    return VilEvaluationResult.CreateError(
                        this.m_typeSystem,
                        type,
                        error,
                        frame,
                        0,
                        DkmEvaluationResultFlags.None,
                        DkmEvaluationResultCategory.Data);
                }
            }
        }

        /// <summary>
        /// Creates an evaluation result into the return value of the given method.  Returns null if
        /// the data for the given return value is unavailable (stale)
        /// </summary>
        /// <param name="frame">Stack frame frame to evaluate</param>
        /// <param name="rawReturnValue">Handle to the return value to evaluate.  This come
        /// from the DkmRawManagedReturnValue which is provided by the EE.</param>
        public VilEvaluationResult GetEvalResultForReturnValue(DkmStackWalkFrame frame, DkmRawManagedReturnValue rawReturnValue)
        {
            // Discards the method that produced the return value; behavior is that of the overload
            // below.
            MethodBase unused;
            return GetEvalResultForReturnValue(frame, rawReturnValue, out unused);
        }

        /// <summary>
        /// Turns a raw managed return value into a result flagged ReturnValue and declared with the
        /// value's runtime type. Null is returned when the return value info cannot be read, when
        /// no slot can be made for it, or on an interpreter failure. method stays null on the early
        /// failures and is set from the active frame just before the result is built.
        /// </summary>
        public VilEvaluationResult GetEvalResultForReturnValue(DkmStackWalkFrame frame, DkmRawManagedReturnValue rawReturnValue, out MethodBase method)
        {
            // Assigned first so every null return leaves the out parameter defined.
            method = null;

            using (LocalContextWrapper lcw = this.CreateLocalContext(frame))
            {
                // Get the public information about the return value

                DkmManagedReturnValueInfo returnValueInfo;

                try
                {
                    returnValueInfo = rawReturnValue.Context.GetReturnValueInfo();
                }
                catch (DkmException)
                {
                    // Is the return value stale at this point? 
                    return null;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return null;
                }

                // Attempt to create an evaluation result for the return value.
                // This should always succeed unless there is an error in the runtime.

                try
                {
                    // The slot is built in the AppDomain of the local context's resolver.
                    Slot resultSlot = this.m_context.GetSlotForReturnValue(returnValueInfo, lcw.Resolver.AppDomain);
                    if (resultSlot == null)
                    {
                        return null;
                    }

                    // The declared type is the runtime type of the slot, since the raw return
                    // value carries no separate declared type.
                    DkmClrType resultType = this.m_typeSystem.GetDkmType(resultSlot.GetTypeX());

                    CorFrame corFrame = lcw.GetActiveFrame();
                    method = corFrame.Function.LmrMethod;

                    return VilEvaluationResult.Create(
                        this.m_typeSystem,
                        resultType,
                        resultSlot,
                        frame,
                        DkmEvaluationResultFlags.ReturnValue,
                        DkmEvaluationResultCategory.Data,
                        DkmEvaluationResultAccessType.None,
                        DkmEvaluationResultStorageType.None,
                        DkmEvaluationResultTypeModifierFlags.None,
                        0);
                }
                catch (InterpreterExecutionException)
                {
                    // This shouldn't happen unless there's an error in the runtime
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the type name of the return value.
        /// </summary>
        /// <param name="rawReturnValue">Handle to the return value to evaluate.  This come
        /// from the DkmRawManagedReturnValue which is provided by the EE.</param>
        /// <returns>The strong name of the return value's type</returns>
        public string GetReturnValueTypeName(DkmRawManagedReturnValue rawReturnValue)
        {
            // There is no stack frame here, so the AppDomain comes from the thread of the return
            // value's context. It is used both for the CorType and for the local context below.
            CorAppDomain appDomainCor = new CorThread((ICorDebugThread)this.m_context.RuntimeInstance.GetCorThread(rawReturnValue.Context.Thread), this.m_context.CorProcess).AppDomain;
            DkmManagedReturnValueInfo returnValueInfo;

            try
            {
                returnValueInfo = rawReturnValue.Context.GetReturnValueInfo();
            }
            catch (DkmException)
            {
                // Is the return value stale at this point? 
                return null;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }

            // now check if we can make an LmrType out of the returnValueInfo

            DkmClrAppDomain dkmAppDomain = this.m_context.RuntimeInstance.FindAppDomain(appDomainCor.Id);
            // Type resolution below happens in the return value's own AppDomain.
            using (this.m_context.CreateLocalContext(dkmAppDomain))
            {
                Type resultType = new CorType((ICorDebugType)returnValueInfo.CorType, appDomainCor).LmrType;

                // Value types other than primitives and enums return null. Reference types,
                // primitives and enums go on to the proxy check.
                if (resultType.IsValueType)
                {
                    if (!resultType.IsPrimitive && !resultType.IsEnum)
                    {
                        // sorry, not supported
                        return null;
                    }
                }

                // The host of the AppDomain's virtual domain decides, through its CLR version,
                // whether the type is a transparent proxy.
                IHost host = this.m_context.GetVirtualAppDomain(appDomainCor).Host;
                if (ClrVersionUtility.GetClrVersion(host).IsTransparentProxy(resultType))
                {
                    // we cannot resolve assembly qualified name for an interface type
                    // as it appears as a TP to the ee.
                    return null;
                }

                return resultType.AssemblyQualifiedName;
            }

        }

        /// <summary>
        /// Gives the assembly-qualified name of the thread's current exception. Null comes back
        /// when there is none or the debugging API fails. System.Exception's name is used when the
        /// exception's own type cannot be resolved from metadata.
        /// </summary>
        public string GetExceptionTypeName(DkmThread thread)
        {
            CorThread corThread = new CorThread(
                (ICorDebugThread) this.m_context.RuntimeInstance.GetCorThread(thread), 
                this.m_context.CorProcess);

            CorAppDomain appDomain;
            try
            {
                appDomain = corThread.AppDomain;
            }
            catch (CorDebugFailureException)
            {
                // If an exception occurs in one of the background CLR threads, the thread's AppDomain will return a
                // null pointer.  To prevent other components from crashing on a null pointer, we return
                // null here indicating that there is no exception type.
                return null;
            }

            // Resolution happens in the AppDomain of the thread, which the try above has made sure
            // is available.
            DkmClrAppDomain appDomainObject = VSHostUtilities.GetDkmClrAppDomain(this.m_context, appDomain);
            using (LocalContextWrapper lcw = this.m_context.CreateLocalContext(appDomainObject))
            {
                try
                {
                    // A thread with no current exception yields null rather than a fallback type
                    // name.
                    CorValue exception = corThread.CurrentException;
                    return exception != null ? exception.LmrType.AssemblyQualifiedName : null;
                }
                catch (MetadataReader.BaseResolutionFailureException)
                {
                    // If we cannot find the exception type on a corrupt minidump, we fall back to
                    // System.Exception and hope for the best.
                    return lcw.Resolver.GetKnownType(AD::KnownType.System_Exception)
                        .AssemblyQualifiedName;
                }
                catch (CorDebugFailureException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the type for the stowed exception.
        /// </summary>
        /// <returns>Strong name of the stowed exception's type</returns>
        public string GetStowedExceptionTypeName()
        {
            // Returns null when the context has no managed stowed exception.
            CorValue stowedException = m_context.GetManagedStowedExceptionAsCorValue();

            if (stowedException == null)
            {
                return null;
            }

            // The local context uses the AppDomain the stowed exception lives in, so its type
            // resolves there.
            DkmClrAppDomain appDomainObject = VSHostUtilities.GetDkmClrAppDomain(this.m_context, stowedException.AppDomain);
            using (LocalContextWrapper lcw = this.m_context.CreateLocalContext(appDomainObject))
            {
                try
                {
                    return stowedException.LmrType.AssemblyQualifiedName;
                }
                catch (MetadataReader.BaseResolutionFailureException)
                {
                    // If we cannot find the exception type on a corrupt minidump, we fall back to
                    // System.Exception and hope for the best.
                    return lcw.Resolver.GetKnownType(AD::KnownType.System_Exception)
                        .AssemblyQualifiedName;
                }
                catch (CorDebugFailureException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Construct a list of DkmClrAlias based on information obtained from various places.
        /// This include $exception, $ReturnValues and $ObjectIds/$Types and $Errors.
        /// $exception is obtained from the thread provided in DkmInspectionContext.
        /// $ReturnValueX and $ReturnValue are obtained from the return value container in the DkmInspectionSession.
        /// $ObjectIds/$Types and $Errors are obtained by going through the aliases held by the alias manager.
        /// </summary>
        /// <param name="inspectionContext">DkmInspectionContext that has been set up with the right thread</param>
        /// <returns>A list of DkmClrAlias that holds information for $alias in the expression evaluator.</returns>
        public List<DkmClrAlias> GetAliases(DkmInspectionContext inspectionContext)
        {
            List<DkmClrAlias> aliases = new List<DkmClrAlias>();

            // $exception is only added when a thread is known and has a current exception.
            if (inspectionContext != null)
            {
                string exceptionTypeName = GetExceptionTypeName(inspectionContext.Thread);
                if (exceptionTypeName != null)
                {
                    aliases.Add(CreateDkmClrAlias(DkmClrAliasKind.Exception, "$exception", exceptionTypeName));
                }
            }

            // Adding $stowedexception alias here only when debugging a crash dump.
            if (this.m_context.IsMinidumpDebugging)
            {
                // A null type name, from a missing exception or a failed lookup, simply leaves the
                // alias out.
                string stowedExceptionTypeName = GetStowedExceptionTypeName();
                if (stowedExceptionTypeName != null)
                {
                    aliases.Add(CreateDkmClrAlias(DkmClrAliasKind.StowedException, "$stowedexception", stowedExceptionTypeName));
                }
            }


            if (inspectionContext != null)
            {
                // Each container may hold a managed or another kind of raw return value; only
                // managed ones produce aliases.
                DkmRawReturnValueContainer[] returnValueContainers = inspectionContext.InspectionSession.GetReturnValueContainers();

                if (returnValueContainers != null)
                {
                    // Indices follow container positions starting at 1 and advance even for
                    // skipped containers. Example: with three containers where the second is not
                    // managed, the aliases are $ReturnValue1 and $ReturnValue3, and $ReturnValue
                    // also names the third.
                    int returnValuesIndex = 1;
                    string lastReturnValueResultName = null;
                    string lastReturnValueResultType = null;

                    foreach (DkmRawReturnValueContainer returnValueContainer in returnValueContainers)
                    {
                        // A container whose raw value is not a DkmRawManagedReturnValue still
                        // consumes an index below.
                        DkmRawManagedReturnValue managedReturnValue = returnValueContainer.RawReturnValue as DkmRawManagedReturnValue;

                        if (managedReturnValue != null)
                        {
                            string fullType = GetReturnValueTypeName(managedReturnValue);
                            if (fullType != null)
                            {
                                string resultName = String.Format(CultureInfo.InvariantCulture, VSHostResources.ReturnValueName, managedReturnValue.Context.Name);
                                string alias = String.Format(CultureInfo.InvariantCulture, "$ReturnValue{0}", returnValuesIndex);

                                aliases.Add(CreateDkmClrAlias(DkmClrAliasKind.ReturnValue, resultName, alias, fullType));

                                lastReturnValueResultName = resultName;
                                lastReturnValueResultType = fullType;
                            }
                        }

                        returnValuesIndex++;
                    }

                    // The last managed return value with a resolvable type is added a second time
                    // under the plain $ReturnValue name, with the same display name and type.
                    if (lastReturnValueResultName != null)
                    {
                        aliases.Add(CreateDkmClrAlias(DkmClrAliasKind.ReturnValue, lastReturnValueResultName, "$ReturnValue", lastReturnValueResultType));
                    }
                }
            }

            // Declared types of aliases are resolved in a local context built from the global
            // context alone, with no frame.
            using (new LocalContextWrapper(this.m_context))
            {
                foreach (DebugAlias fixedUpAlias in m_context.DebugAliasManager.GetAllAliases())
                {

                    string typeName = fixedUpAlias.GetDeclaredType()
                        .AssemblyQualifiedName;

                    // VariableAlias entries carry custom type info and become Variable aliases;
                    // every other alias is reported as an ObjectId.
                    VariableAlias variableAlias = fixedUpAlias as VariableAlias;
                    if (variableAlias != null)
                    {
                        aliases.Add(CreateDkmClrAlias(
                            fixedUpAlias.Name,
                            typeName,
                            variableAlias.CustomTypeInfoPayloadTypeId,
                            variableAlias.CustomTypeInfoPayload));
                    }
                    else
                    {
                        aliases.Add(CreateDkmClrAlias(DkmClrAliasKind.ObjectId, fixedUpAlias.Name, typeName));
                    }
                }
            }
            return aliases;
        }

        /// <summary>
        /// Gives the value an object ID alias and stores it on the result. A result that already
        /// has an alias is left unchanged. Only values backed by a debuggee heap object can get
        /// one; anything else throws.
        /// </summary>
        public void CreateObjectId(VilEvaluationResult result)
        {
            string alias = result.Alias;
            if (alias != null)
            {
                // Already has an alias
                return;
            }

            using (this.m_context.CreateLocalContext(result.Frame))
            {
                // Interpreter-only slots are not ICorValueSlot and so cannot receive an object ID.
                ICorValueSlot valueSlot = result.Slot as ICorValueSlot;
                ICorHeapValue heapValueX = valueSlot != null ? valueSlot.CorValue.CastToHeapValue() : null;
                if (heapValueX == null)
                {
                    throw new InvalidOperationException("Cannot create an Object ID for this evaluation result");
                }

                // The alias manager chooses the alias name; it is written back so later calls see
                // it and skip creation.
                alias = this.AliasManager.CreateObjectId(heapValueX);
                result.Alias = alias;
            }
        }

        /// <summary>
        /// Gives the object at the address the object id the debugger made for it.
        /// </summary>
        public void AddObjectId(DkmStackWalkFrame frame, string alias, ulong address)
        {
            // Registers alias for the debuggee object at address, in the AppDomain of the frame's
            // resolver.
            using (LocalContextWrapper lcw = this.m_context.CreateLocalContext(frame))
            {
                // An address that does not resolve to a CorValue-backed slot is ignored with no
                // error.
                ICorValueSlot valueSlot = this.m_context.CorProcess.GetSlotForHeapObject(address, lcw.Resolver.AppDomain) as ICorValueSlot;
                if (valueSlot != null)
                {
                    this.AliasManager.CreateObjectId(valueSlot.CorValue.CastToHeapValue(), alias);
                }
            }
        }

        /// <summary>
        /// Removes the result's object ID and clears Alias on the result. A result without an alias
        /// is left unchanged.
        /// </summary>
        public void DeleteObjectId(VilEvaluationResult result)
        {
            if (result.Alias == null)
            {
                return;
            }

            using (this.m_context.CreateLocalContext(result.Frame))
            {
                this.AliasManager.DeleteAlias(result.Alias);
                result.Alias = null;
            }
        }

        /// <summary>
        /// First clears the notification on the task flagged by an earlier call. Then, when the
        /// active frame belongs to an async state machine with a builder, it finds the builder's
        /// task and sets or clears its wait-completion notification according to value. Under CLR
        /// native compilation the flag is written straight into the task's state flags. Otherwise
        /// the task comes from a real func-eval of get_Task and SetNotificationForWaitCompletion is
        /// called on it. Func-eval failures are swallowed.
        /// </summary>
        public void SetAsyncStepOutFlag(DkmStackWalkFrame frame, bool value)
        {
            using (LocalContextWrapper lcw = this.m_context.CreateLocalContext(frame))
            {
                // If the user step's out, step's or continues we want to reset the flag on the task that we previously 
                // set it on as it causes the task to bubble exceptions.
                if (m_taskHandleStepOut != null)
                {
                    // The previous task is always cleared with false, whatever the new value is.
                    // The handle is then disposed and forgotten, so it is cleared only once.
                    this.SetAsyncStepOutFlagOnTask(lcw, m_taskHandleStepOut, false);
                    ((IDisposable)m_taskHandleStepOut).Dispose();
                    m_taskHandleStepOut = null;
                }

                // Frames that are not async state machine methods have no builder, and the call
                // ends after the cleanup above.
                CorObjectValue builderHandleX = GetAsyncBuilder(lcw);
                if (builderHandleX == null)
                {
                    return;
                }

                // The native compilation path edits the task in place and never stores
                // m_taskHandleStepOut, so the next call has nothing of this task to clear.
                if (m_context.IsClrNativeCompilation())
                {
                    // m_task is read from the builder found here directly; no inner m_builder
                    // field is followed on this path.
                    FieldInfo taskFieldInfo = builderHandleX.LmrType.GetField("m_task",
                                                                              BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                    if (taskFieldInfo != null)
                    {
                        ICorValue taskMemberValue = CorValueUtility.GetFieldValue(builderHandleX,
                                                                                             taskFieldInfo);
                        if (taskMemberValue != null)
                        {
                            ICorReferenceValue taskHandleValue = taskMemberValue.CastToReferenceValue();
                            if (taskHandleValue != null)
                            {
                                CorObjectValue taskObject = taskHandleValue.Dereference().CastToObjectValue() as CorObjectValue;
                                FieldInfo stateFlagsFieldInfo = taskObject.LmrType.GetField("m_stateFlags", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                CorGenericValue taskStateFlags = (CorGenericValue)CorValueUtility.GetFieldValue(taskObject, stateFlagsFieldInfo).CastToGenericValue();

                                // Toggle the wait-for-completion notification bit in the task's state flags
                                byte[] taskStateFlagsByteArray = taskStateFlags.GetValueAsByteArray();
                                // Only the 0x10 bit of byte 3 changes. OR with 0x10 sets it, AND
                                // with 0xEF clears it, and the other bits keep their values.
                                if (value)
                                {
                                    taskStateFlagsByteArray[3] = (byte) (taskStateFlagsByteArray[3] | 0x10);
                                }
                                else
                                {
                                    taskStateFlagsByteArray[3] = (byte) (taskStateFlagsByteArray[3] & 0xEF);
                                }
                                // The modified bytes are written back to the debuggee's field
                                // value.
                                taskStateFlags.SetValueAsByteArray(taskStateFlagsByteArray);
                            }
                        }
                    }
                }
                else
                {
                    MethodInfo getTaskMethod;
                    try
                    {
                        // Metadata resolution failures while finding get_Task end the call
                        // silently; the flag is left unchanged.
                        getTaskMethod = builderHandleX.LmrType.GetMethod("get_Task",
                                                                         BindingFlags.Instance | BindingFlags.Public);
                    }
                    catch (MetadataReader.BaseResolutionFailureException)
                    {
                        return;
                    }

                    if (getTaskMethod == null)
                    {
                        return;
                    }

                    // The builder's CorValue is turned into a slot so it can be passed as this to
                    // the real func-eval.
                    CallArgs args = new CallArgs(m_context.GetSlotForCorValue(builderHandleX));
                    try
                    {
                        // A null task leaves m_taskHandleStepOut null, so nothing is flagged in
                        // this call.
                        CorValue taskHandle = RealFuncEval.DoRealFuncEval(getTaskMethod, args);
                        if (taskHandle == null)
                        {
                            return;
                        }

                        // Kept as a handle so the next call can reach the same task to clear the
                        // flag.
                        m_taskHandleStepOut = taskHandle.CastToHandleValue();
                    }
                    catch (FuncEvalException)
                    {
                        // We need to not throw here since we do not want to abort the continue or step action. We
                        // do this as a convenience to users who do this to allow them to distinguish between
                        // exceptions that they expect and those they do not.  Most non async code will just swallow
                        // these exceptions anyway.
                    }
                    catch (RealFuncEvalException)
                    {
                        // We need to not throw here since we do not want to abort the continue or step action. We
                        // do this as a convenience to users who do this to allow them to distinguish between
                        // exceptions that they expect and those they do not.  Most non async code will just swallow
                        // these exceptions anyway.
                    }
                }

                // Only the get_Task path can have set the handle during this call; the native path
                // and every early exit skip this.
                if (m_taskHandleStepOut != null)
                {
                    this.SetAsyncStepOutFlagOnTask(lcw, m_taskHandleStepOut, value);
                }
            }
        }

        /// <summary>
        /// Calls the task's non-public SetNotificationForWaitCompletion(value) by real func-eval.
        /// Returns quietly when the handle no longer points to an object, the method is missing,
        /// metadata cannot be resolved, or the func-eval fails. Callers can therefore use it while
        /// stepping without risking an exception.
        /// </summary>
        private void SetAsyncStepOutFlagOnTask(LocalContextWrapper lcw, ICorHandleValue taskHandle, bool value)
        {
            // The handle may outlive the object's usefulness; a null dereference ends the call.
            ICorValue taskValue = taskHandle.Dereference();
            
            if (taskValue == null)
            {
                return;
            }
            
            CorObjectValue taskObject = taskValue.CastToObjectValue() as CorObjectValue;

            if (taskObject == null)
            {
                return;
            }

            MethodInfo setNotificationForWaitCompltionMethodInfo = null;
            try
            {
                // Looked up on the runtime type of the task object, as a non-public instance
                // method.
                setNotificationForWaitCompltionMethodInfo = taskObject.LmrType.GetMethod("SetNotificationForWaitCompletion",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                
                if (setNotificationForWaitCompltionMethodInfo == null)
                {
                    return;
                }
            }
            catch (MetadataReader.BaseResolutionFailureException)
            {
                return;
            }
            
            // The bool argument is created in the VM's slot factory and passed together with the
            // task as this.
            CallArgs args = new CallArgs(
                                     m_context.GetSlotForCorValue(taskObject),
                                     new Slot[]{Utility.GetSlotForBool(lcw.VM.SlotFactory, value)});
            try
            {
                RealFuncEval.DoRealFuncEval(
                    setNotificationForWaitCompltionMethodInfo,
                    args);
            }
            catch (FuncEvalException)
            {
                // We need to not throw here since we do not want to abort the continue or step action. We do this as a
                // convenience to users who do this to allow them to distinguish between exceptions that they expect
                // and those they do not.  Most non async code will just swallow these exceptions anyway.
            }
            catch (RealFuncEvalException)
            {
                // We need to not throw here since we do not want to abort the continue or step action. We do this as a
                // convenience to users who do this to allow them to distinguish between exceptions that they expect
                // and those they do not.  Most non async code will just swallow these exceptions anyway.
            }
        }

        /// <summary>
        /// Returns an identity for the async method running at frame as an IntPtr. It finds the
        /// builder, steps into an inner m_builder when present, and reads its m_task reference.
        /// When that reference is missing or null, it calls the builder's get_ObjectIdForDebugger
        /// by real func-eval. The chosen object gets a strong handle through the fake value layer,
        /// and the handle's out value is returned. Under CLR native compilation the task's m_taskId
        /// is wrapped in a fake handle instead.
        /// </summary>
        public IntPtr GetAsyncMethodIdentity(DkmStackWalkFrame frame)
        {
            using (LocalContextWrapper lcw = this.m_context.CreateLocalContext(frame))
            {
                // Without a builder the frame is not an async state machine method, and this
                // throws rather than returning a default identity.
                CorObjectValue builderHandleX = this.GetAsyncBuilder(lcw);
                if (builderHandleX == null)
                {
                    throw new InvalidOperationException("Unable to find an async method builder");
                }

                // Filled by CreateHandle at the end of the common path.
                IntPtr backingFieldOffset;
                ICorReferenceValue taskHandleX = null;
                try
                {
                    // See if our async builder has an actual builder field in it (which also needs to be the case
                    // in order to get the ObjectIdForDebugger method).

                    FieldInfo fieldInfo = builderHandleX.LmrType.GetField("m_builder",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    // A builder with no m_builder field is used as is for the m_task lookup below.
                    if (fieldInfo != null)
                    {
                        ICorValue methodBuilderValue = CorValueUtility.GetFieldValue(
                            builderHandleX,
                            fieldInfo);

                        if (methodBuilderValue != null)
                        {
                            // m_builder is supposed to be a value type, but even if it were not we can treat it like
                            // it was by treating the dereferenced value as our new this

                            builderHandleX = (methodBuilderValue.CastToObjectValue() as CorObjectValue) ?? builderHandleX;
                        }
                    }

                    // Looked up on whichever builder is current, the outer one or the inner
                    // m_builder.
                    fieldInfo = builderHandleX.LmrType.GetField(
                        "m_task",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    if (fieldInfo != null)
                    {
                        ICorValue taskMemberValue = CorValueUtility.GetFieldValue(
                            builderHandleX,
                            fieldInfo);

                        if (taskMemberValue != null)
                        {
                            // The ?? keeps taskHandleX null when the field value is not a
                            // reference.
                            taskHandleX = taskMemberValue.CastToReferenceValue() ?? taskHandleX;
                        }
                    }
                }
                catch (MetadataReader.BaseResolutionFailureException e)
                {
                    throw new InvalidOperationException(e.Message);
                }

                // Native compilation always enters this block, even when a task reference was
                // found, and returns from inside it.
                if (taskHandleX == null || taskHandleX.IsNull || m_context.IsClrNativeCompilation())
                {
                    // The task id is read directly instead of calling into the debuggee.
                    if (m_context.IsClrNativeCompilation())
                    {
                        // Don't do a real func eval but wrap the task id in a fake handle value. 
                        CorObjectValue taskObject = taskHandleX.Dereference().CastToObjectValue() as CorObjectValue;
                        // m_taskId is looked up on the task's runtime type first, then on its base
                        // type.
                        FieldInfo taskIdFieldInfo = taskObject.LmrType.GetField("m_taskId",
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);


                        if (taskIdFieldInfo == null)
                        {
                            // The handle value may point to Task<T>, so look at m_taskId on the base type.
                            if (taskObject.LmrType.BaseType != null)
                            {
                                taskIdFieldInfo = taskObject.LmrType.BaseType.GetField("m_taskId",
                                                                                   BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            }
                        }
                        ICorValue stateValue = CorValueUtility.GetFieldValue(taskObject,
                            taskIdFieldInfo);
                        // The id value becomes a fake slot wrapped in a fake handle value, and its
                        // native handle is returned directly to the expression evaluator.
                        return FakeValueFactory.GetNativeHandleValueToPassToEE(
                            new FakeAsyncMethodIdentityHandleValue(m_context.FakeProcess.FakeValueFactory.CreateFakeValueForSlot(m_context.GetSlotForCorValue(stateValue))));
                    }
                    
                    try
                    {
                        MethodInfo getObjectIdForDebuggerMethod = builderHandleX.LmrType.GetMethod(
                        "get_ObjectIdForDebugger",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                        if (getObjectIdForDebuggerMethod == null)
                        {
                            throw new InvalidOperationException("Could not find backing value for async method builder.");
                        }

                        // Runs the getter in the debuggee with the builder as this and no
                        // arguments. Both a null result and a null reference throw.
                        CorValue builderReference = RealFuncEval.DoRealFuncEval(
                                                       getObjectIdForDebuggerMethod,
                                                       new CallArgs(this.m_context.GetSlotForCorValue(builderHandleX), new Slot[0]));
                        if (builderReference == null)
                        {
                            throw new InvalidOperationException("get_ObjectIdForDebugger returned an unexpected result.");
                        }

                        // The reference returned by the getter replaces the missing task reference
                        // and goes through the same handle creation below.
                        taskHandleX = builderReference.CastToReferenceValue();
                        
                        if (taskHandleX == null || taskHandleX.IsNull)
                        {
                            throw new InvalidOperationException("get_ObjectIdForDebugger returned a null reference.");
                        }
                    }
                    catch (MetadataReader.BaseResolutionFailureException e)
                    {
                        // Every failure on this path is reported as InvalidOperationException, so
                        // callers handle a single exception type.
                        throw new InvalidOperationException(e.Message);
                    }
                    catch (FuncEvalException)
                    {
                        throw new InvalidOperationException("Error executing get_ObjectIdForDebugger");
                    }
                    catch (RealFuncEvalException)
                    {
                        throw new InvalidOperationException("Error executing get_ObjectIdForDebugger");
                    }
                }
                
                ((AbstractObjectHeapValue)CorValueWrapperFactory.GetFakeValue(taskHandleX.Dereference(), m_context.FakeProcess)).CreateHandle(CorDebugHandleType.HANDLE_STRONG, out backingFieldOffset);
                // backingFieldOffset is the out value of CreateHandle. That call makes a strong
                // handle for the dereferenced task or object ID reference through the fake
                // process.
                return backingFieldOffset;
            }
        }

        /// <summary>
        /// Two handles compare equal when GetValue reports the same number for both; the objects'
        /// contents are not examined.
        /// </summary>
        public bool CompareHandleValues(ICorDebugHandleValue v1, ICorDebugHandleValue v2)
        {
            ulong v1value;
            v1.GetValue(out v1value);
            ulong v2value;
            v2.GetValue(out v2value);
            return v1value == v2value;
        }

        /// <summary>
        /// Finds the async method builder of the state machine whose method runs in the active
        /// frame. Argument 0 is taken as a reference to the state machine and dereferenced to an
        /// object. The builder field is then looked up as &lt;&gt;t__builder, falling back to
        /// $Builder. Every missing step returns null rather than throwing, so callers treat null as
        /// not an async frame.
        /// </summary>
        private CorObjectValue GetAsyncBuilder(LocalContextWrapper lcw)
        {
            CorFrame frameCor = lcw.GetActiveFrameNoThrow();
            if (frameCor == null)
            {
                return null;
            }

            // Argument 0 of the state machine's method is its this, which for a struct state
            // machine arrives as a reference.
            ICorValue builderInstanceCor = frameCor.GetArgument(0);
            if (builderInstanceCor == null)
            {
                return null;
            }

            // async method builders are value types (oh well), which means our incoming argument
            // is a reference to the builder instead of the object instance itself.

            ICorReferenceValue builderCor = builderInstanceCor.CastToReferenceValue();
            // A this that is not a reference, as for a class instance passed by value, returns
            // null here.
            if (builderCor == null)
            {
                return null;
            }

            ICorValue valueCor = builderCor.Dereference();
            if (valueCor == null)
            {
                return null;
            }

            ICorObjectValue objectCor = valueCor.CastToObjectValue();
            if (objectCor == null)
            {
                return null;
            }

            Type builderType;
            try
            {
                // The reference's own type can be a byref to the state machine, so the element
                // type is taken before looking up fields.
                builderType = builderCor.LmrType;
                if (builderType.IsByRef)
                {
                    builderType = builderType.GetElementType();
                }
            }
            catch (MetadataReader.BaseResolutionFailureException)
            {
                return null;
            }

            // Searches public and non-public instance fields of the state machine type.
            FieldInfo builderFieldInfo = builderType.GetField(
                "<>t__builder",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (builderFieldInfo == null)
            {
                // Fall back to variable in C# 5.0 RC and before
                builderFieldInfo = builderType.GetField(
                    "$Builder",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }

            // A type with neither field name is not treated as an async state machine.
            if (builderFieldInfo == null)
            {
                return null;
            }

            ICorValue builderInstanceCorValue = CorValueUtility.GetFieldValue(objectCor, builderFieldInfo);
            if (builderInstanceCorValue == null)
            {
                return null;
            }

            // The builder field's value is returned as an object value, or null if it is not one.
            return builderInstanceCorValue.CastToObjectValue() as CorObjectValue;
        }

        /// <summary>
        /// Loads the visualizer host assembly in the debuggee, then creates the host through its
        /// static Create method. Empty or null names throw ArgumentNullException. Debuggee
        /// exceptions and func-eval failures come back through the three out strings with a null
        /// result. Other exceptions, such as the FileNotFoundException raised when the host
        /// assembly cannot be loaded, reach the caller.
        /// </summary>
        public VilEvaluationResult InstantiateDebuggeeSideVisualizerType(
            DkmEvaluationResult evalResult,
            string debuggeeSideVisualizerTypeName,
            string debuggeeSideVisualizerAssemblyName,
            string debuggeeSideVisualizerHostTypeName,
            string debuggeeSideVisualizerHostAssemblyName,
            string probePath,
            out string exceptionType,
            out string exceptionStackTrace,
            out string exceptionMessage)
        {
            // Only the four names are required; probePath may be null or empty.
            if (String.IsNullOrEmpty(debuggeeSideVisualizerTypeName))
            {
                throw new ArgumentNullException("debuggeeSideVisualizerTypeName");
            }

            if (String.IsNullOrEmpty(debuggeeSideVisualizerAssemblyName))
            {
                throw new ArgumentNullException("debuggeeSideVisualizerAssemblyName");
            }

            if (String.IsNullOrEmpty(debuggeeSideVisualizerHostTypeName))
            {
                throw new ArgumentNullException("debuggeeSideVisualizerHostTypeName");
            }

            if (String.IsNullOrEmpty(debuggeeSideVisualizerHostAssemblyName))
            {
                throw new ArgumentNullException("debuggeeSideVisualizerHostAssemblyName");
            }

            VilEvaluationResult hostResult;
            exceptionType = null;
            exceptionStackTrace = null;
            exceptionMessage = null;
            try
            {
                // The host assembly is loaded first so that resolving the host type below can find
                // it.
                LoadAssemblyOnDebuggee(evalResult, debuggeeSideVisualizerHostAssemblyName, probePath);
                hostResult = InstantiateDebuggeeSideVisualizerHost(
                    evalResult,
                    debuggeeSideVisualizerHostTypeName,
                    debuggeeSideVisualizerHostAssemblyName,
                    debuggeeSideVisualizerTypeName,
                    debuggeeSideVisualizerAssemblyName,
                    probePath);
            }
            catch (DebuggeeVisualizerException dve)
            {
                // All three out strings come from the same exception, so they describe one
                // failure.
                exceptionType = dve.ExceptionType;
                exceptionStackTrace = dve.ExceptionStackTrace;
                exceptionMessage = dve.ExceptionMessage;
                return null;
            }

            return hostResult;
        }

        /// <summary>
        /// Calls Dispose on the visualizer host in the debuggee. A DebuggeeVisualizerException is
        /// reported through the out strings instead of being thrown; other exceptions propagate.
        /// </summary>
        public void DisposeDebuggeeSideVisualizerType(
            DkmEvaluationResult evalResult,
            VilEvaluationResult visualizerHostObjectEvalResult,
            out string exceptionType,
            out string exceptionStackTrace,
            out string exceptionMessage)
        {
            // Either argument being null throws an ArgumentNullException with no parameter name.
            if (evalResult == null || visualizerHostObjectEvalResult == null)
            {
                throw new ArgumentNullException();
            }

            exceptionType = null;
            exceptionStackTrace = null;
            exceptionMessage = null;
            try
            {
                // Returns nothing, so the out strings are the only sign of a debuggee-side
                // failure.
                DisposeHelper(evalResult, visualizerHostObjectEvalResult);
            }
            catch (DebuggeeVisualizerException dve)
            {
                exceptionType = dve.ExceptionType;
                exceptionStackTrace = dve.ExceptionStackTrace;
                exceptionMessage = dve.ExceptionMessage;
            }
        }

        /// <summary>
        /// Returns the bytes produced by the host's GetData for the visualized object. On a
        /// debuggee-side failure it returns null with the out strings set. It also returns null
        /// when func-eval is unavailable, without setting them.
        /// </summary>
        public byte[] GetDataFromDebuggeeSideVisualizer(
            DkmEvaluationResult evalResult,
            VilEvaluationResult visualizerHostObjectEvalResult,
            VilEvaluationResult visualizedObjectEvalResult,
            out string exceptionType,
            out string exceptionStackTrace,
            out string exceptionMessage)
        {
            if (evalResult == null || visualizerHostObjectEvalResult == null || visualizedObjectEvalResult == null)
            {
                throw new ArgumentNullException();
            }

            exceptionType = null;
            exceptionStackTrace = null;
            exceptionMessage = null;
            try
            {
                return GetDataHelper(evalResult, visualizerHostObjectEvalResult, visualizedObjectEvalResult);
            }
            catch (DebuggeeVisualizerException dve)
            {
                exceptionType = dve.ExceptionType;
                exceptionStackTrace = dve.ExceptionStackTrace;
                exceptionMessage = dve.ExceptionMessage;
                return null;
            }
        }

        /// <summary>
        /// Sends dataIn to the host's TransferData with the visualized object and returns the bytes
        /// it produces. Failures are reported the same way as for GetData.
        /// </summary>
        public byte[] TransferDataToDebuggeeSideVisualizer(
            DkmEvaluationResult evalResult,
            VilEvaluationResult visualizerHostObjectEvalResult,
            VilEvaluationResult visualizedObjectEvalResult,
            byte[] dataIn,
            out string exceptionType,
            out string exceptionStackTrace,
            out string exceptionMessage)
        {
            if (evalResult == null || visualizerHostObjectEvalResult == null || visualizedObjectEvalResult == null)
            {
                throw new ArgumentNullException();
            }

            exceptionType = null;
            exceptionStackTrace = null;
            exceptionMessage = null;
            try
            {
                return TransferDataHelper(evalResult, visualizerHostObjectEvalResult, visualizedObjectEvalResult, dataIn);
            }
            catch (DebuggeeVisualizerException dve)
            {
                exceptionType = dve.ExceptionType;
                exceptionStackTrace = dve.ExceptionStackTrace;
                exceptionMessage = dve.ExceptionMessage;
                return null;
            }
        }

        /// <summary>
        /// Sends dataIn to the host's CreateReplacementObject and updates the visualized object's
        /// slot with the returned object. A debuggee-side failure fills the out strings.
        /// </summary>
        public void CreateReplacementObjectOnDebuggeeSideVisualizer(
            DkmEvaluationResult evalResult,
            VilEvaluationResult visualizerHostObjectEvalResult,
            VilEvaluationResult visualizedObjectEvalResult,
            byte[] dataIn,
            out string exceptionType,
            out string exceptionStackTrace,
            out string exceptionMessage)
        {
            if (evalResult == null || visualizerHostObjectEvalResult == null || visualizedObjectEvalResult == null)
            {
                throw new ArgumentNullException();
            }

            exceptionType = null;
            exceptionStackTrace = null;
            exceptionMessage = null;
            try
            {
                // No value is returned; success is signalled only by the out strings staying null.
                CreateReplacementObjectHelper(evalResult, visualizerHostObjectEvalResult, visualizedObjectEvalResult, dataIn);
            }
            catch (DebuggeeVisualizerException dve)
            {
                exceptionType = dve.ExceptionType;
                exceptionStackTrace = dve.ExceptionStackTrace;
                exceptionMessage = dve.ExceptionMessage;
            }
        }

        /// <summary>
        /// Returns the file location of assemblyName as loaded in the debuggee. If it is not loaded
        /// yet, it is first loaded by a real func-eval of Assembly.Load. Null comes back when it
        /// cannot be loaded or only a synthetic assembly exists. Without func-eval this throws.
        /// </summary>
        public string GetPathToAssembly(DkmEvaluationResult evalResult, string assemblyName)
        {
            if (evalResult == null || String.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException();
            }

            string assemblyPath = null;
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                if (lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval())
                {
                    AssemblyResolver resolver = lcw.Resolver;
                    AssemblyName name = new AssemblyName(assemblyName);
                    // The resolver may return a synthetic assembly, which has no usable location
                    // and is treated as absent.
                    Assembly assembly = resolver.TryResolveAssembly(name);
                    if (assembly == null || resolver.IsSyntheticAssembly(assembly))
                    {
                        try
                        {
                            // The resolver is asked again only when the load reports success. A
                            // debuggee FileNotFoundException makes the load return false and
                            // leaves assembly unchanged.
                            if (LoadAssemblyOnDebuggee(evalResult, assemblyName))
                            {
                                assembly = resolver.TryResolveAssembly(name);
                            }
                        }
                        catch (DebuggeeVisualizerException)
                        {
                            // The assembly could not be loaded in the debuggee; no path is returned.
                        }
                    }

                    // A synthetic assembly left over from the first lookup gives a null path.
                    if (assembly != null && !resolver.IsSyntheticAssembly(assembly))
                    {
                        assemblyPath = assembly.Location;
                    }
                }
                else
                {
                    throw new InvalidOperationException("Unable to perform function evaluation on the debuggee.");
                }

                return assemblyPath;
            }
        }

        /// <summary>
        /// Calls the host type's static Create(string, string, string) by real func-eval with the
        /// visualizer type name, its assembly name and the probe path. The result is wrapped only
        /// when it is a non-null reference; otherwise null is returned. Func-eval failures become
        /// DebuggeeVisualizerException, except that the thread-slip code is retried once.
        /// </summary>
        private VilEvaluationResult InstantiateDebuggeeSideVisualizerHost(
            DkmEvaluationResult evalResult,
            string hostTypeName,
            string hostAssemblyName,
            string debuggeeSideVisualizerTypeName,
            string debuggeeSideVisualizerAssemblyName,
            string probePath)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                VilEvaluationResult hostResult = null;
                if (lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval())
                {
                    // Caps the thread-slip retry at one; a second slip failure is thrown like any
                    // other.
                    int cRetries = 0;
                    bool fRetry;
                    do
                    {
                        fRetry = false;
                        try
                        {
                            AssemblyName hostAssembly = new AssemblyName(hostAssemblyName);
                            // The host assembly is expected to be loaded already by
                            // LoadAssemblyOnDebuggee, so this lookup uses TryResolveAssembly.
                            Type hostType = lcw.Resolver.TryResolveAssembly(hostAssembly).GetType(hostTypeName);
                            Type stringType = lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_STRING);
                            // Create must be public, static and take exactly three strings.
                            MethodInfo createMethod = hostType.GetMethod(
                                "Create",
                                BindingFlags.Public | BindingFlags.Static,
                                null,
                                new Type[] { stringType, stringType, stringType },
                                null);

                            // All three string arguments are created in the local VM's slot
                            // factory before the call.
                            Slot visualizerTypeNameSlot = Utility.GetSlotForString(lcw.LocalContext.VM.SlotFactory, debuggeeSideVisualizerTypeName);
                            Slot visualizerAssemblyNameSlot = Utility.GetSlotForString(lcw.LocalContext.VM.SlotFactory, debuggeeSideVisualizerAssemblyName);
                            Slot probePathSlot = Utility.GetSlotForString(lcw.LocalContext.VM.SlotFactory, probePath);
                            CallArgs args = new CallArgs(null, new Slot[] { visualizerTypeNameSlot, visualizerAssemblyNameSlot, probePathSlot });

                            CorValue result = RealFuncEval.DoRealFuncEval(createMethod, args);
                            Slot resultSlot = this.m_context.GetSlotForCorValue(result);
                            // A value type or null result leaves hostResult null, and the caller
                            // returns that null as a normal result.
                            if (!resultSlot.IsValueType && !resultSlot.IsNull())
                            {
                                hostResult = VilEvaluationResult.Create(
                                    this.m_typeSystem,
                                    this.m_typeSystem.GetDkmType(resultSlot.GetTypeX()),
                                    resultSlot,
                                    evalResult.StackFrame,
                                    DkmEvaluationResultFlags.None,
                                    DkmEvaluationResultCategory.Data,
                                    DkmEvaluationResultAccessType.None,
                                    DkmEvaluationResultStorageType.None,
                                    DkmEvaluationResultTypeModifierFlags.None,
                                    0);
                            }
                        }
                        catch (FuncEvalException fee)
                        {
                            // Retry once if the thread needs to slip
                            if (fee.HResult == 262176 && cRetries < 1)
                            {
                                cRetries++;
                                fRetry = true;
                            }
                            else
                            {
                                // The HRESULT is turned into text and reported under the exception
                                // type name FuncEvalException with an empty stack trace.
                                throw new DebuggeeVisualizerException("FuncEvalException", String.Empty, GetFuncEvalErrorMessage(fee.HResult));
                            }
                        }
                        catch (RealFuncEvalException rfee)
                        {
                            string exceptionType, exceptionStackTrace, exceptionMessage;
                            DebuggeeVisualizerException.GetDebuggeeExceptionData(rfee, evalResult, out exceptionType, out exceptionStackTrace, out exceptionMessage);
                            throw new DebuggeeVisualizerException(exceptionType, exceptionStackTrace, exceptionMessage);
                        }
                    } while (fRetry);
                }
                else
                {
                    throw new InvalidOperationException("Unable to perform Function Evaluation on the debuggee.");
                }

                return hostResult;
            }
        }

        /// <summary>
        /// Ensures assemblyFullName is loaded in the debuggee. It returns true at once if the
        /// resolver already has it. Otherwise it tries Assembly.Load, then Assembly.LoadFrom on
        /// probePath joined with Name.dll and Name.exe in that order. When every attempt fails it
        /// throws FileNotFoundException, so it never returns false.
        /// </summary>
        internal bool LoadAssemblyOnDebuggee(DkmEvaluationResult evalResult, string assemblyFullName, string probePath)
        {
            System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(assemblyFullName);

            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                // Any assembly the resolver returns, synthetic or not, ends the method here.
                if (lcw.Resolver.TryResolveAssembly(new AssemblyName(assemblyFullName)) != null)
                {
                    return true;
                }
            }

            // A failed Assembly.Load, including a debuggee FileNotFoundException, returns false
            // and lets the probe path be tried.
            bool fLoaded = LoadAssemblyOnDebuggee(evalResult, assemblyFullName);
            if (!fLoaded && probePath != null)
            {
                // Example: for assembly name Vis and probePath P, the file Vis.dll under P is
                // tried before Vis.exe. A file that does not exist is skipped without a func-eval,
                // and the first successful load stops the search.
                foreach (string extension in new string[] { "dll", "exe" })
                {
                    string assemblyPath = System.IO.Path.Combine(probePath, assemblyName.Name + "." + extension);
                    if (System.IO.File.Exists(assemblyPath))
                    {
                        fLoaded = LoadAssemblyOnDebuggeeFromPath(evalResult, assemblyPath);
                        if (fLoaded)
                        {
                            break;
                        }
                    }
                }
            }

            // Reached with false only when neither Assembly.Load nor any probed file loaded the
            // assembly.
            if (!fLoaded)
            {
                throw new System.IO.FileNotFoundException();
            }

            return fLoaded;
        }

        /// <summary>
        /// Runs Assembly.LoadFrom(assemblyPath) in the debuggee and returns true when it yields a
        /// non-null assembly. Every func-eval failure or debuggee exception, including a missing
        /// file, becomes DebuggeeVisualizerException. Unlike Assembly.Load below, there is no
        /// thread-slip retry.
        /// </summary>
        private bool LoadAssemblyOnDebuggeeFromPath(DkmEvaluationResult evalResult, string assemblyPath)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                if (!(lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval()))
                {
                    throw new InvalidOperationException("Unable to do func-evals");
                }

                bool fLoaded = false;
                // LoadFrom is found on the known Assembly type by its single string parameter.
                MethodBase loadFromMethod = lcw.Resolver.GetKnownType(AD::KnownType.System_Reflection_Assembly).GetMethod(
                    "LoadFrom",
                    new Type[] { lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_STRING) });
                CallArgs args = new CallArgs(null, new Slot[] { Utility.GetSlotForString(lcw.VM.SlotFactory, assemblyPath) });
                try
                {
                    CorValue result = RealFuncEval.DoRealFuncEval(loadFromMethod, args);
                    Slot resultSlot = this.m_context.GetSlotForCorValue(result);
                    // A null assembly result is reported as false rather than as an exception.
                    fLoaded = resultSlot != null && !resultSlot.IsNull();
                }
                catch (FuncEvalException fee)
                {
                    throw new DebuggeeVisualizerException("FuncEvalException", String.Empty, GetFuncEvalErrorMessage(fee.HResult));
                }
                catch (RealFuncEvalException rfee)
                {
                    string exceptionType, exceptionStackTrace, exceptionMessage;
                    DebuggeeVisualizerException.GetDebuggeeExceptionData(rfee, evalResult, out exceptionType, out exceptionStackTrace, out exceptionMessage);
                    throw new DebuggeeVisualizerException(exceptionType, exceptionStackTrace, exceptionMessage);
                }

                return fLoaded;
            }
        }

        /// <summary>
        /// Runs Assembly.Load(assemblyName) in the debuggee unless the resolver already has it. A
        /// FileNotFoundException thrown in the debuggee is swallowed and yields false. Other
        /// debuggee exceptions and func-eval failures become DebuggeeVisualizerException, after one
        /// retry for the thread-slip code. Without func-eval it throws InvalidOperationException.
        /// </summary>
        private bool LoadAssemblyOnDebuggee(DkmEvaluationResult evalResult, string assemblyName)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                // A resolved assembly returns true before the func-eval check, so this works even
                // when func-eval is unavailable.
                if (lcw.Resolver.TryResolveAssembly(new AssemblyName(assemblyName)) != null)
                {
                    return true;
                }

                bool fLoaded = false;
                // Both the context's IsFuncEvalEnabled and the global ShouldDoRealFuncEval must
                // allow real func-eval.
                if (lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval())
                {
                    bool fRetry;
                    int cRetries = 0;
                    do
                    {
                        fRetry = false;
                        // Found again on each retry pass, together with a fresh string argument
                        // slot.
                        MethodBase loadMethod = lcw.Resolver.GetKnownType(AD::KnownType.System_Reflection_Assembly).GetMethod(
                            "Load",
                            new Type[] { lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_STRING) });
                        CallArgs args = new CallArgs(null, new Slot[] { Utility.GetSlotForString(lcw.VM.SlotFactory, assemblyName) });
                        try
                        {
                            CorValue result = RealFuncEval.DoRealFuncEval(loadMethod, args);
                            Slot resultSlot = this.m_context.GetSlotForCorValue(result);
                            // A null result from Load counts as not loaded.
                            fLoaded = resultSlot != null && !resultSlot.IsNull();
                        }
                        catch (FuncEvalException fee)
                        {
                            // Retry once if the thread needs to slip
                            if (fee.HResult == 262176 && cRetries < 1)
                            {
                                cRetries++;
                                fRetry = true;
                            }
                            else
                            {
                                throw new DebuggeeVisualizerException("FuncEvalException", String.Empty, GetFuncEvalErrorMessage(fee.HResult));
                            }
                        }
                        catch (RealFuncEvalException rfee)
                        {
                            // A missing assembly is not an error here; the caller decides what to do.
                            CorHandleValue exceptionObject = rfee.ExceptionObject;
                            if (this.m_context.GetSlotForCorValue(exceptionObject).GetTypeX().FullName != "System.IO.FileNotFoundException")
                            {
                                string exceptionType, exceptionStackTrace, exceptionMessage;
                                DebuggeeVisualizerException.GetDebuggeeExceptionData(rfee, evalResult, out exceptionType, out exceptionStackTrace, out exceptionMessage);
                                throw new DebuggeeVisualizerException(exceptionType, exceptionStackTrace, exceptionMessage);
                            }
                        }
                    } while (fRetry);
                }
                else
                {
                    throw new InvalidOperationException("Unable to do func-evals");
                }

                return fLoaded;
            }
        }

        /// <summary>
        /// Calls the host's GetData(object) by real func-eval and copies the returned byte array
        /// out of the debuggee. Value types that are not already boxed are boxed so they fit the
        /// object parameter. The evaluation timeout is set to CustomVisualizerFuncEvalTimeout.
        /// Without func-eval it returns null rather than throwing.
        /// </summary>
        private byte[] GetDataHelper(
            DkmEvaluationResult evalResult,
            VilEvaluationResult visualizerHostObjectEvalResult,
            VilEvaluationResult visualizedObjectEvalResult)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                byte[] data = null;
                // Keeps the current evaluation flags and replaces only the timeout for this call.
                lcw.SetEvalInfo(lcw.EvalFlags, CustomVisualizerFuncEvalTimeout);
                if (lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval())
                {
                    try
                    {
                        Slot hostSlot = visualizerHostObjectEvalResult.Slot;
                        Slot visualizedSlot = visualizedObjectEvalResult.Slot;
                        // A struct that is already boxed is passed unchanged; others are boxed in
                        // the local VM first.
                        if (visualizedSlot.IsValueType && !visualizedSlot.IsBox)
                        {
                            visualizedSlot = Utility.Box(lcw.VM, visualizedSlot);
                        }

                        Type hostType = hostSlot.GetTypeX();
                        // GetData is matched on a public instance method taking a single object
                        // parameter.
                        Type objectType = lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_OBJECT);
                        MethodInfo getDataMethod = hostType.GetMethod(
                            "GetData",
                            BindingFlags.Public | BindingFlags.Instance,
                            null,
                            new Type[] { objectType },
                            null);
                        CallArgs args = new CallArgs(hostSlot, new Slot[] { visualizedSlot });
                        CorValue result = RealFuncEval.DoRealFuncEval(getDataMethod, args);
                        // The bytes are copied out before the debuggee handle to the returned
                        // array is disposed.
                        data = CorDebugUtility.GetRawBytesFromByteArray(result);
                        ((IDisposable)result.CastToHandleValue()).Dispose();
                    }
                    catch (FuncEvalException fee)
                    {
                        throw new DebuggeeVisualizerException("FuncEvalException", String.Empty, GetFuncEvalErrorMessage(fee.HResult));
                    }
                    catch (RealFuncEvalException rfee)
                    {
                        string exceptionType, exceptionStackTrace, exceptionMessage;
                        DebuggeeVisualizerException.GetDebuggeeExceptionData(rfee, evalResult, out exceptionType, out exceptionStackTrace, out exceptionMessage);
                        throw new DebuggeeVisualizerException(exceptionType, exceptionStackTrace, exceptionMessage);
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Works like GetDataHelper but passes the UI-side bytes along with the visualized value to
        /// TransferData(object, byte[]). The bytes become a debuggee array through
        /// GetSlotForObject. The visualized value is not boxed here, and the returned bytes are
        /// copied out before the result handle is disposed.
        /// </summary>
        private byte[] TransferDataHelper(
            DkmEvaluationResult evalResult,
            VilEvaluationResult visualizerHostObjectEvalResult,
            VilEvaluationResult visualizedObjectEvalResult,
            byte[] uiSideData)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                byte[] data = null;
                lcw.SetEvalInfo(lcw.EvalFlags, CustomVisualizerFuncEvalTimeout);
                if (lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval())
                {
                    try
                    {
                        Slot hostSlot = visualizerHostObjectEvalResult.Slot;
                        Slot visualizedSlot = visualizedObjectEvalResult.Slot;
                        Type hostType = hostSlot.GetTypeX();
                        Type objectType = lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_OBJECT);
                        // The byte[] type is built from the resolver's built-in unsigned byte type
                        // so the lookup matches the debuggee's signature.
                        Type byteArrayType = lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_U1).MakeArrayType();
                        MethodInfo transferDataMethod = hostType.GetMethod(
                            "TransferData",
                            BindingFlags.Public | BindingFlags.Instance,
                            null,
                            new Type[] { objectType, byteArrayType },
                            null);
                        // The UI-side bytes are turned into a slot in the local VM so the
                        // func-eval can pass them as the second argument.
                        Slot dataSlot = Utility.GetSlotForObject(lcw.LocalContext.VM, uiSideData);
                        CallArgs args = new CallArgs(hostSlot, new Slot[] { visualizedSlot, dataSlot });
                        CorValue result = RealFuncEval.DoRealFuncEval(transferDataMethod, args);
                        data = CorDebugUtility.GetRawBytesFromByteArray(result);
                        ((IDisposable)result.CastToHandleValue()).Dispose();
                    }
                    catch (FuncEvalException fee)
                    {
                        throw new DebuggeeVisualizerException("FuncEvalException", String.Empty, GetFuncEvalErrorMessage(fee.HResult));
                    }
                    catch (RealFuncEvalException rfee)
                    {
                        string exceptionType, exceptionStackTrace, exceptionMessage;
                        DebuggeeVisualizerException.GetDebuggeeExceptionData(rfee, evalResult, out exceptionType, out exceptionStackTrace, out exceptionMessage);
                        throw new DebuggeeVisualizerException(exceptionType, exceptionStackTrace, exceptionMessage);
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Calls the host's CreateReplacementObject(object, byte[]) by real func-eval with the
        /// visualized value and the UI-side bytes. The returned object's slot and the visualized
        /// slot are then handed to CorDebugUtility.CopySlot. The result handle is disposed
        /// afterwards, and the same custom timeout as GetData applies.
        /// </summary>
        private void CreateReplacementObjectHelper(
            DkmEvaluationResult evalResult,
            VilEvaluationResult visualizerHostObjectEvalResult,
            VilEvaluationResult visualizedObjectEvalResult,
            byte[] uiSideData)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                lcw.SetEvalInfo(lcw.EvalFlags, CustomVisualizerFuncEvalTimeout);
                if (lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval())
                {
                    try
                    {
                        Slot hostSlot = visualizerHostObjectEvalResult.Slot;
                        Slot visualizedSlot = visualizedObjectEvalResult.Slot;
                        Type hostType = hostSlot.GetTypeX();
                        Type objectType = lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_OBJECT);
                        Type byteArrayType = lcw.Resolver.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_U1).MakeArrayType();
                        MethodInfo createReplacementMethod = hostType.GetMethod(
                            "CreateReplacementObject",
                            BindingFlags.Public | BindingFlags.Instance,
                            null,
                            new Type[] { objectType, byteArrayType },
                            null);
                        Slot dataSlot = Utility.GetSlotForObject(lcw.LocalContext.VM, uiSideData);
                        CallArgs args = new CallArgs(hostSlot, new Slot[] { visualizedSlot, dataSlot });
                        CorValue result = RealFuncEval.DoRealFuncEval(createReplacementMethod, args);
                        Slot resultSlot = this.m_context.GetSlotForCorValue(result);
                        // Runs before the result handle is disposed on the next line, while the
                        // returned object is still held.
                        CorDebugUtility.CopySlot(visualizedSlot, resultSlot);
                        ((IDisposable)result.CastToHandleValue()).Dispose();
                    }
                    catch (FuncEvalException fee)
                    {
                        throw new DebuggeeVisualizerException("FuncEvalException", String.Empty, GetFuncEvalErrorMessage(fee.HResult));
                    }
                    catch (RealFuncEvalException rfee)
                    {
                        string exceptionType, exceptionStackTrace, exceptionMessage;
                        DebuggeeVisualizerException.GetDebuggeeExceptionData(rfee, evalResult, out exceptionType, out exceptionStackTrace, out exceptionMessage);
                        throw new DebuggeeVisualizerException(exceptionType, exceptionStackTrace, exceptionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Calls the host's public parameterless Dispose by real func-eval. Nothing happens when
        /// func-eval is unavailable. Unlike the other visualizer helpers, the evaluation timeout is
        /// not replaced.
        /// </summary>
        private void DisposeHelper(DkmEvaluationResult evalResult, VilEvaluationResult visualizerHostObjectEvalResult)
        {
            using (LocalContextWrapper lcw = this.CreateLocalContext(evalResult.InspectionContext, evalResult.StackFrame))
            {
                if (lcw.IsFuncEvalEnabled && lcw.GlobalContext.ShouldDoRealFuncEval())
                {
                    try
                    {
                        Slot hostSlot = visualizerHostObjectEvalResult.Slot;
                        // Dispose is looked up on the host slot's runtime type.
                        MethodInfo disposeMethod = hostSlot.GetTypeX().GetMethod(
                            "Dispose",
                            BindingFlags.Public | BindingFlags.Instance,
                            null,
                            new Type[0],
                            null);
                        CallArgs args = new CallArgs(hostSlot);
                        RealFuncEval.DoRealFuncEval(disposeMethod, args);
                    }
                    catch (FuncEvalException fee)
                    {
                        throw new DebuggeeVisualizerException("FuncEvalException", String.Empty, GetFuncEvalErrorMessage(fee.HResult));
                    }
                    catch (RealFuncEvalException rfee)
                    {
                        string exceptionType, exceptionStackTrace, exceptionMessage;
                        DebuggeeVisualizerException.GetDebuggeeExceptionData(rfee, evalResult, out exceptionType, out exceptionStackTrace, out exceptionMessage);
                        throw new DebuggeeVisualizerException(exceptionType, exceptionStackTrace, exceptionMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a failed real func-eval should be retried in the interpreter. Every
        /// HRESULT is retried except the two timeout codes and the thread-slip code, and the slip
        /// code also adds CrossThreadDependency to flags. Example: 262176 gives fRetry false with
        /// the flag added; 0 or any unlisted code gives fRetry true with flags unchanged.
        /// </summary>
        private static void HandleFuncEvalException(int hr, ref DkmEvaluationResultFlags flags, out bool fRetry)
        {
            // The default is to retry; only the codes below turn it off.
            fRetry = true;

            // Timeouts are not retried
            if (hr == 262147 || hr == 262148)
            {
                fRetry = false;
                return;
            }

            // The evaluation depends on other threads running
            if (hr == 262176)
            {
                flags |= DkmEvaluationResultFlags.CrossThreadDependency;
                fRetry = false;
            }
        }

        /// <summary>
        /// Maps a func-eval HRESULT to a localized resource string. Codes listed together share one
        /// message. 0 gives the general failure text and any unlisted code gives the generic
        /// func-eval text. Callers pass cRetries here, which holds an HRESULT rather than a count.
        /// </summary>
        private static string GetFuncEvalErrorMessage(int hr)
        {
            switch (hr)
            {
                case 0:
                    return VSHostResources.ExpressionEvalGeneralFailure;
                case 262147:
                case 262148:
                    return VSHostResources.FuncEvalError_Timeout;
                case 262150:
                case 262158:
                    return VSHostResources.FuncEvalError_ThreadSuspended;
                case 262151:
                    return VSHostResources.FuncEvalError_SleepWaitJoin;
                case 262152:
                    return VSHostResources.FuncEvalError_BadThreadState;
                case 262153:
                    return VSHostResources.FuncEvalError_ThreadNotStarted;
                case 262154:
                case -2146233581:
                    return VSHostResources.FuncEvalError_BadStartPoint;
                case 262157:
                    return VSHostResources.FuncEvalError_StopRequested;
                case 262159:
                    return VSHostResources.FuncEvalError_UnscheduledFiber;
                case 262176:
                    return VSHostResources.FuncEvalError_ThreadSlipRequired;
                case 262167:
                    return VSHostResources.FuncEvalError_PriorEvalTimeout;
                case -2147221469:
                    return VSHostResources.FuncEvalError_OutOfMemory;
                case -2146231262:
                case 134234132:
                    return VSHostResources.FuncEvalError_StackOverflowState;
                case -2146231261:
                    return VSHostResources.FuncEvalError_GCUnsafe;
                case -2146231260:
                    return VSHostResources.FuncEvalError_Prolog;
                case -2146231259:
                    return VSHostResources.FuncEvalError_Native;
                case -2146231258:
                    return VSHostResources.FuncEvalError_Optimized;
                case -2146231256:
                    return VSHostResources.FuncEvalError_WrongAppDomain;
                default:
                    return VSHostResources.FuncEvalError_Generic;
            }
        }

        /// <summary>
        /// Turns an interpreter failure into user text after reporting it to telemetry. Checks run
        /// in a fixed order and the first match wins. Specific exception types come first, then a
        /// nonzero real func-eval HRESULT. Then, for a live process without CLR native compilation
        /// and with a virtual call stack deeper than one entry, comes the reason CanDoFuncEval
        /// gives for the thread. The remaining exception types follow, ending with the general
        /// failure text.
        /// </summary>
        private string GetInterpreterExecutionErrorMessage(
            LocalContextWrapper lcw,
            DkmThread thread,
            int hrRealFuncEvalError,
            InterpreterExecutionException exception,
            InspectionQueryUserContext userContext = InspectionQueryUserContext.Unknown)
        {
            // Reported before any classification, so every call is counted whatever message is
            // chosen.
            Telemetry.OnGetInterpreterExecutionErrorMessage(m_context, lcw, thread, hrRealFuncEvalError, exception);

            // A timeout inside the interpreter uses the same text as a real func-eval timeout.
            if (exception is VilTimeoutException)
            {
                return VSHostResources.FuncEvalError_Timeout;
            }

            if (exception is MaxInstructionCountExceededException)
            {
                return VSHostResources.MaxInstructionsExceeded;
            }

            if (exception is AsyncFrameVariableNotAvailableException)
            {
                return VSHostResources.AsyncFrameVariableNotAvailable;
            }

            if (exception is UnableToDecodeTransparentProxyException)
            {
                return VSHostResources.UnableToDecodeTransparentProxy;
            }

            if (exception is FunctionCallNotSupportedException)
            {
                return VSHostResources.ImplictFuncEvalDisabled;
            }

            if (exception is ModuleNotInAppDomainException)
            {
                return VSHostResources.WrongAppDomain;
            }

            // Reflection-object failures take their text from the context, which knows the target
            // object involved.
            TargetReflectionObjectException targetReflectionObjectException = exception as TargetReflectionObjectException;
            if (targetReflectionObjectException != null)
            {
                return m_context.GetUnableToDecodeTargetReflectionObjectMessage(targetReflectionObjectException);
            }

            StaticFieldNotAvailableException staticFieldNotAvailableException = exception as StaticFieldNotAvailableException;
            if (staticFieldNotAvailableException != null)
            {
                return m_context.GetStaticFieldNotAvailableMessage(lcw.ExpressionEvaluatorRootCall, staticFieldNotAvailableException);
            }

            BinaryResolutionFailureException binaryResolutionFailureException = exception as BinaryResolutionFailureException;
            if (binaryResolutionFailureException != null)
            {
                return binaryResolutionFailureException.Message;
            }

            // Both exception kinds carry the method that could not run. When the failure is inside
            // a nested call, the message names both the root call and that method.
            if (exception is ReflectionInvokerException || exception is MethodNotHookedException)
            {
                MethodBase failedMethod;
                ReflectionInvokerException reflectionInvokerException = exception as ReflectionInvokerException;
                if (reflectionInvokerException != null)
                {
                    failedMethod = reflectionInvokerException.Method;
                }
                else
                {
                    failedMethod = ((MethodNotHookedException)exception).Method;
                }

                // Uses DeclaringType.FullName and Name of the failing method for both formats
                // below.
                string failedTypeName = failedMethod.DeclaringType.FullName;
                string failedMethodName = failedMethod.Name;
                MethodBase rootCall = lcw.ExpressionEvaluatorRootCall;
                // Example: evaluating A.get_P when it calls B.M, which cannot run, gives the
                // emulator format with A, get_P, B and M. A failure in A.get_P itself uses the
                // shorter format.
                if (rootCall != null && !Object.ReferenceEquals(rootCall, failedMethod))
                {
                    string emulatorFormat = m_context.IsMinidumpDebugging
                        ? VSHostResources.UnableToInvokeMethod_Emulator_Minidump
                        : VSHostResources.UnableToInvokeMethod_Emulator_Live;
                    return String.Format(
                        emulatorFormat,
                        rootCall.DeclaringType.FullName,
                        rootCall.Name,
                        failedTypeName,
                        failedMethodName);
                }

                // Minidump and live sessions use different wording for the same failure.
                string format = m_context.IsMinidumpDebugging
                    ? VSHostResources.UnableToInvokeMethod_Minidump
                    : VSHostResources.UnableToInvokeMethod_Live;
                return String.Format(format, failedTypeName, failedMethodName);
            }

            // Intrinsic call errors map one-to-one to messages. Invalid object addresses also
            // depend on whether this is a minidump.
            IntrinsicCallException intrinsicCallException = exception as IntrinsicCallException;
            if (intrinsicCallException != null)
            {
                switch (intrinsicCallException.ErrorType)
                {
                    case InstrinsicCallErrorType.NO_EXCEPTION:
                        return VSHostResources.NoCurrentException;
                    case InstrinsicCallErrorType.NO_RETURN_VALUE:
                        return VSHostResources.NoReturnValue;
                    case InstrinsicCallErrorType.WRONG_ARG_COUNT:
                        return String.Format(VSHostResources.WrongArgCountToIntrinsic, intrinsicCallException.MethodName);
                    case InstrinsicCallErrorType.INVALID_OBJECT_ADDRESS:
                        return m_context.IsMinidumpDebugging
                            ? VSHostResources.InvalidObjectAddress_Minidump
                            : VSHostResources.InvalidObjectAddress_Live;
                    case InstrinsicCallErrorType.INVALID_ALIAS:
                        return VSHostResources.InvalidAlias;
                    case InstrinsicCallErrorType.VARIABLE_ALREADY_EXISTS:
                        return VSHostResources.VariableAlreadyExists;
                    case InstrinsicCallErrorType.CANNOT_EDIT_OBJECT_ID:
                        return VSHostResources.CannotEditObjectId;
                    default:
                        // Any error type not listed falls back to the enum member's name.
                        return intrinsicCallException.ErrorType.ToString();
                }
            }

            CorDebugFailureException corDebugFailureException = exception as CorDebugFailureException;
            if (corDebugFailureException != null)
            {
                // HRESULTs not listed fall through to the checks below instead of returning here.
                switch ((int)corDebugFailureException.HResult)
                {
                    case -2146233597:
                        return VSHostResources.ClassInExpressionNotLoaded;
                    case -2146233596:
                        return VSHostResources.VariableNotAvailable;
                    case -2146233595:
                    case -2146231223:
                        // On a minidump, a failed memory read is named after the root call when
                        // one is known, and otherwise reported as an invalid object address.
                        if (m_context.IsMinidumpDebugging)
                        {
                            if (lcw.ExpressionEvaluatorRootCall != null)
                            {
                                return String.Format(VSHostResources.ReadVirtualError, lcw.ExpressionEvaluatorRootCall.FullName);
                            }
                            return VSHostResources.InvalidObjectAddress_Minidump;
                        }
                        return VSHostResources.UnableToReadMemory;
                    case -2146233534:
                        return VSHostResources.EnCHangingField;
                    case -2146231258:
                        return VSHostResources.VariableOptimized;
                    case -2146231243:
                        return VSHostResources.MissingMetadata;
                    case -2147024882:
                        return VSHostResources.UnableToAllocateMemory;
                }
            }

            // Reports only the simple name of the assembly whose metadata is invalid.
            InvalidMetadataException invalidMetadataException = exception as InvalidMetadataException;
            if (invalidMetadataException != null)
            {
                AssemblyName assemblyName = invalidMetadataException.Assembly.GetName();
                return String.Format(VSHostResources.InvalidMetadata, assemblyName.Name);
            }

            // Placed after the type-specific checks, so their messages take priority over an
            // earlier func-eval HRESULT.
            if (hrRealFuncEvalError != 0)
            {
                return GetFuncEvalErrorMessage(hrRealFuncEvalError);
            }

            // Only consulted for a live, non-native-compiled process whose virtual call stack has
            // more than one entry. Zero and E_FAIL from CanDoFuncEval both fall through.
            if (exception.VirtualCallStack.Length > 1 &&
                !m_context.IsMinidumpDebugging &&
                !m_context.IsClrNativeCompilation())
            {
                // Report why a real func-eval would not have been possible on this thread (ignoring E_FAIL).
                int hrCanDoFuncEval = m_context.RuntimeInstance.CanDoFuncEval(thread);
                if (hrCanDoFuncEval != 0 && hrCanDoFuncEval != (int)HResult.E_FAIL)
                {
                    return GetFuncEvalErrorMessage(hrCanDoFuncEval);
                }
            }

            // Telemetry only; the message chosen below is the same for every user context.
            if (userContext == InspectionQueryUserContext.EvaluateBreakpointCondition)
            {
                Telemetry.OnBreakpointConditionEvaluationVilLimitationError();
            }

            // Native method failures get their text from the context, with the root call for
            // reference.
            NativeMethodException nativeMethodException = exception as NativeMethodException;
            if (nativeMethodException != null)
            {
                return m_context.GetNativeMethodEvaluatedMessage(lcw.ExpressionEvaluatorRootCall, nativeMethodException);
            }

            UnsupportedInterpreterOperationException unsupportedOperationException = exception as UnsupportedInterpreterOperationException;
            if (unsupportedOperationException != null)
            {
                return unsupportedOperationException.Message;
            }

            if (exception is ThreadNotAvailableException)
            {
                return VSHostResources.ExpressionEvalThreadNotAvailable;
            }

            if (exception is DelegateFuncEvalException)
            {
                return VSHostResources.ExpressionEvalDelegateFuncEvalFail;
            }

            // A field read on a hooked synthetic object is reported with the root call when one is
            // known, using the same two-level pattern as the method failures above.
            FieldAccessOfHookedObjectSlotException fieldAccessException = exception as FieldAccessOfHookedObjectSlotException;
            if (fieldAccessException != null)
            {
                MethodBase rootCall = lcw.ExpressionEvaluatorRootCall;
                if (rootCall != null)
                {
                    string emulatorFormat = m_context.IsMinidumpDebugging
                        ? VSHostResources.FieldNotAvailableInSyntheticObject_Emulator_Minidump
                        : VSHostResources.FieldNotAvailableInSyntheticObject_Emulator_Live;
                    return String.Format(
                        emulatorFormat,
                        rootCall.DeclaringType.FullName,
                        rootCall.Name,
                        fieldAccessException.Field.DeclaringType.FullName,
                        fieldAccessException.Field.Name);
                }

                string format = m_context.IsMinidumpDebugging
                    ? VSHostResources.FieldNotAvailableInSyntheticObject_Minidump
                    : VSHostResources.FieldNotAvailableInSyntheticObject_Live;
                return String.Format(
                    format,
                    fieldAccessException.Field.DeclaringType.FullName,
                    fieldAccessException.Field.Name);
            }

            // A FuncEvalException reaching this far is described by its own HRESULT.
            FuncEvalException funcEvalException = exception as FuncEvalException;
            if (funcEvalException != null)
            {
                return GetFuncEvalErrorMessage(funcEvalException.HResult);
            }

            // The final fallback when no check above matched.
            return VSHostResources.ExpressionEvalGeneralFailure;
        }

        private static string FormatInternalError(string message)
        {
            return String.Format(VSHostResources.InternalErrorInEE, message);
        }

        /// <summary>
        /// Error result for a member that cannot be evaluated. It uses the short type Name, not
        /// FullName, in UnableToEvalMember. The result has error code 0 and the Data category,
        /// unlike the Property category used for getter failures.
        /// </summary>
        private VilEvaluationResult CreateMemberEvalUnsupportedResult(
            Type parentType,
            Type resultType,
            string memberName,
            DkmStackWalkFrame frame)
        {
            string error = String.Format(VSHostResources.UnableToEvalMember, parentType.Name, memberName);
            return VilEvaluationResult.CreateError(
                this.m_typeSystem,
                resultType,
                error,
                frame,
                0,
                DkmEvaluationResultFlags.None,
                DkmEvaluationResultCategory.Data);
        }

        /// <summary>
        /// Both calls are made for their effects; the returned values are discarded.
        /// </summary>
        private void EnsureInitialized(LocalContextWrapper lcw)
        {
            this.m_context.ShouldDoRealFuncEval();
            lcw.Resolver.GetIntrinsicMethodsAssembly();
        }

        /// <summary>
        /// Rebuilds a context from the frame stored in a previous result; see the frame overload
        /// below.
        /// </summary>
        private LocalContextWrapper CreateLocalContext(VilEvaluationResult previousResult)
        {
            return CreateLocalContext(previousResult.Frame);
        }

        private LocalContextWrapper CreateLocalContext(DkmInspectionContext inspectionContext, VilEvaluationResult previousResult)
        {
            return CreateLocalContext(inspectionContext, previousResult.Frame);
        }

        /// <summary>
        /// Frame-only contexts are marked with SetNewManagedEE and take no settings from an
        /// inspection context.
        /// </summary>
        private LocalContextWrapper CreateLocalContext(DkmStackWalkFrame frame)
        {
            LocalContextWrapper lcw = this.m_context.CreateLocalContext(frame);
            lcw.SetNewManagedEE();
            return lcw;
        }

        /// <summary>
        /// Contexts built with an inspection context take their evaluation settings from it through
        /// SetEvalInfo, and are not marked with SetNewManagedEE.
        /// </summary>
        private LocalContextWrapper CreateLocalContext(DkmInspectionContext inspectionContext, DkmStackWalkFrame frame)
        {
            LocalContextWrapper lcw = this.m_context.CreateLocalContext(frame);
            lcw.SetEvalInfo(inspectionContext);
            return lcw;
        }

        /// <summary>
        /// Uses the same text for the alias's name and full name.
        /// </summary>
        private static DkmClrAlias CreateDkmClrAlias(DkmClrAliasKind kind, string name, string typeName)
        {
            return CreateDkmClrAlias(kind, name, name, typeName);
        }

        /// <summary>
        /// Non-variable aliases carry an empty type-info id and the shared empty payload.
        /// </summary>
        private static DkmClrAlias CreateDkmClrAlias(DkmClrAliasKind kind, string name, string fullname, string typeName)
        {
            return DkmClrAlias.Create(kind, name, fullname, typeName, Guid.Empty, s_emptyByteCollection);
        }

        private static DkmClrAlias CreateDkmClrAlias(
            string name,
            string typeName,
            Guid customTypeInfoPayloadTypeId,
            ReadOnlyCollection<byte> customTypeInfoPayload)
        {
            // A null payload is replaced by the shared empty collection before DkmClrAlias.Create
            // sees it.
            customTypeInfoPayload = customTypeInfoPayload ?? s_emptyByteCollection;
            return DkmClrAlias.Create(
                DkmClrAliasKind.Variable,
                name,
                name,
                typeName,
                customTypeInfoPayloadTypeId,
                customTypeInfoPayload);
        }

        /// <summary>
        /// Walks from type up its base classes and returns the first public instance ToString()
        /// returning string declared at that level, so the most derived override wins. The walk
        /// stops before System.Object and System.ValueType, so a type inheriting only their
        /// ToString gives null. Example: for class B deriving from A, where only A overrides
        /// ToString, A.ToString is returned.
        /// </summary>
        private static MethodInfo Find_ToStringMethod(Type type, AD::ITypeUniverse universe)
        {
            Type objectType = universe.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_OBJECT);
            Type valueTypeType = universe.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_VALUETYPE);
            Type stringType = universe.GetBuiltInType(AD::CorElementType.ELEMENT_TYPE_STRING);

            // Stop at System.Object / System.ValueType, whose ToString is not interesting
            for (; type != null && !type.Equals(objectType) && !type.Equals(valueTypeType); type = type.BaseType)
            {
                // DeclaredOnly limits each step to methods the current type itself declares, so
                // inherited methods are found only when the loop reaches their declaring type.
                foreach (MethodInfo method in type.GetMethods(
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // A ToString overload with parameters, or one returning something other than
                    // string, is ignored.
                    if (method.ReturnType.Equals(stringType) &&
                        String.Equals(method.Name, "ToString", StringComparison.Ordinal) &&
                        method.GetParameters().Length == 0)
                    {
                        return method;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// One shared read-only empty payload, used for every alias without custom type info.
        /// </summary>
        private static readonly ReadOnlyCollection<byte> s_emptyByteCollection = new ReadOnlyCollection<byte>(new byte[0]);
    }
}
