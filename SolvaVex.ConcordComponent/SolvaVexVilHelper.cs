/*
 * Connects a Concord CLR runtime instance to a VIL interpreter that evaluates compiled inspection
 * queries. GetOrCreateInstance keeps one helper per runtime instance as a data item, and that
 * helper creates the interpreter and an inspection session on first use. A query enters through
 * ExecuteInspectionQuery, which applies the format specifiers it recognises and resolves the query
 * assembly. It then passes through ExecuteQueryInternal to the interpreter, and
 * ConvertVilEvaluationResultAsync turns the interpreter's result into a Concord evaluation result
 * for the caller's continuation. Continuing the process closes the session and notifies the
 * interpreter, and closing the data item disposes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Microsoft.VisualStudio.VIL.VisualStudioHost;
using Microsoft.VisualStudio.Debugger.CallStack;
using System.Collections.ObjectModel;
using ReflectionMagic;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CorDebugInterop;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// Per-runtime-instance state for interpreted evaluation, stored on the DkmClrRuntimeInstance
    /// as a data item so Concord closes it with the runtime.
    /// </summary>
    public class SolvaVexVilHelper : DkmDataItem
    {
        /// <summary>
        /// Created lazily by CurrentInspectionSession and closed on every continue or dispose, so
        /// each stop gets a fresh session.
        /// </summary>
        private DkmInspectionSession m_inspectionSession;
        /// <summary>
        /// Created lazily by VilInterpreter; IsVilInitialized reports whether this has happened
        /// yet.
        /// </summary>
        private Interpreter m_interpreter;
        private readonly DkmClrRuntimeInstance m_runtimeInstance;
        /// <summary>
        /// Cache of per-type info, created on the first GetTypeInfo call and replaced wholesale by
        /// ClearTypeInfoCache; guarded by m_lock.
        /// </summary>
        private DkmClrTypeDictionary<SolvaVexTypeInfo> m_typeInfoDictionary;
        /// <summary>
        /// Set once by OnProcessExit so the interpreter is told about the exit only a single time.
        /// </summary>
        private bool m_fProcessExited;

        /// <summary>
        /// Returns the helper already attached to the runtime instance, or builds one and attaches
        /// it with CreateNew so that later calls find the same object.
        /// </summary>
        public static SolvaVexVilHelper GetOrCreateInstance(DkmClrRuntimeInstance runtimeInstance)
        {
            var vilHelper = runtimeInstance.GetDataItem<SolvaVexVilHelper>();
            if (vilHelper != null)
                return vilHelper;
            vilHelper = new SolvaVexVilHelper(runtimeInstance);
            runtimeInstance.SetDataItem(DkmDataCreationDisposition.CreateNew, vilHelper);
            return vilHelper;
        }

        /// <summary>
        /// Guards only m_typeInfoDictionary; the lazy interpreter and session fields are not taken
        /// under this lock.
        /// </summary>
        object m_lock = new object();

        private SolvaVexVilHelper(DkmClrRuntimeInstance runtimeInstance)
        {
            m_runtimeInstance = runtimeInstance;
        }

        public VilEvaluationServices EvaluationServices
        {
            get { return VilInterpreter.EvaluationServices; }
        }

        /// <summary>
        /// Created on demand for the runtime's process and set back to null by OnProcessContinue
        /// and Dispose, so the next read after a continue builds a new session.
        /// </summary>
        public DkmInspectionSession CurrentInspectionSession
        {
            get
            {
                if (m_inspectionSession == null)
                    m_inspectionSession = DkmInspectionSession.Create(m_runtimeInstance.Process, null);
                return m_inspectionSession;
            }
        }

        public VilTypeSystem TypeSystem
        {
            get { return VilInterpreter.TypeSystem; }
        }

        /// <summary>
        /// First access builds the interpreter through CreateInterpreter; EvaluationServices and
        /// TypeSystem both go through this property and so also trigger creation.
        /// </summary>
        public Interpreter VilInterpreter
        {
            get
            {
                if (m_interpreter == null)
                {
                    m_interpreter = CreateInterpreter(m_runtimeInstance);
                }
                return m_interpreter;
            }
        }

        public DkmClrRuntimeInstance RuntimeInstance
        {
            get { return m_runtimeInstance; }
        }

        /// <summary>
        /// Builds a DkmClrType from a metadata type by recursing into element types, generic
        /// arguments and function pointer signatures. Null input gives null, which also lets a null
        /// function-pointer return type pass through.
        /// </summary>
        public static DkmClrType GetDkmType(DkmClrAppDomain appDomain, Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            if (type == null)
                return null;
            var elementType = type.GetElementType();
            DkmClrType dkmElementType = null;
            DkmClrModuleInstance moduleInstance;
            var syntheticMvid = Guid.Empty;
            // A non-element type is placed in the module instance that matches its module's MVID
            // in this app domain.
            if (elementType == null)
            {
                moduleInstance = appDomain.FindClrModuleInstance(type.Module.ModuleVersionId);
                // When no loaded module matches, the first module instance of the app domain
                // stands in and the type's real MVID is passed as syntheticMvid so the created
                // type still carries it.
                if (moduleInstance == null)
                {
                    moduleInstance = appDomain.GetClrModuleInstances()[0];
                    syntheticMvid = type.Module.ModuleVersionId;
                }
            }
            else
            {
                // For arrays, pointers and by-refs the element type is converted first, and the
                // outer type lives in the element type's module. For example int[][] recurses to
                // int[], then to int.
                dkmElementType = GetDkmType(appDomain, elementType);
                moduleInstance = dkmElementType.ModuleInstance;
            }

            var corElementType = (CorElementType)type.GetCorElementType();
            var arrayRank = 0;
            // Rank stays 0 for non-array types; for int[,] it is 2.
            if (type.IsArray)
            {
                arrayRank = type.GetArrayRank();
            }

            ReadOnlyCollection<DkmClrType> dkmGenericArguments = null;
            var genericArguments = type.GetGenericArguments();
            if (genericArguments != null)
            {
                dkmGenericArguments = new ReadOnlyCollection<DkmClrType>(GetDkmTypeArray(appDomain, genericArguments));
            }

            DkmClrType functionPointerReturnType = null;
            ReadOnlyCollection<DkmClrType> functionPointerArgumentTypes = null;
            // Only function pointer types carry return and argument types; for every other type
            // both stay null.
            if (corElementType == CorElementType.FnPtr)
            {
                functionPointerReturnType = GetDkmType(appDomain, type.GetFunctionReturnType());
                functionPointerArgumentTypes = new ReadOnlyCollection<DkmClrType>(
                    GetDkmTypeArray(appDomain, type.GetFunctionArgumentTypes()));
            }


            // On hosts that do not support the VS15Update3 API level, the overload without
            // function pointer parameters is used, so the function pointer data computed above is
            // dropped there.
            if (!DkmComponentManager.IsApiVersionSupported(DkmApiVersion.VS15Update3))
            {
                return CreateDkmClrTypeVS2015Update1(type, moduleInstance, dkmGenericArguments, dkmElementType, corElementType, arrayRank, syntheticMvid);
            }
            return CreateDkmClrTypeVS2015Update0(type, moduleInstance, dkmGenericArguments, dkmElementType, corElementType, arrayRank, syntheticMvid, functionPointerReturnType, functionPointerArgumentTypes);
        }
        static DkmClrType CreateDkmClrTypeVS2015Update1(Microsoft.VisualStudio.Debugger.Metadata.Type type, DkmClrModuleInstance moduleInstance, ReadOnlyCollection<DkmClrType> genericArguments, DkmClrType elementType, CorElementType corElementType, int arrayRank, Guid syntheticMvid)
        {
            return DkmClrType.Create(moduleInstance, type.MetadataToken, genericArguments, elementType, (uint)corElementType, arrayRank, syntheticMvid);
        }

        static DkmClrType CreateDkmClrTypeVS2015Update0(Microsoft.VisualStudio.Debugger.Metadata.Type type, DkmClrModuleInstance moduleInstance, ReadOnlyCollection<DkmClrType> genericArguments, DkmClrType elementType, CorElementType corElementType, int arrayRank, Guid syntheticMvid, DkmClrType functionPointerReturnType, ReadOnlyCollection<DkmClrType> functionPointerArgumentTypes)
        {
            return DkmClrType.Create(moduleInstance, type.MetadataToken, genericArguments, elementType, (uint)corElementType, arrayRank, syntheticMvid, functionPointerReturnType, functionPointerArgumentTypes);
        }

        /// <summary>
        /// Converts each type in order through GetDkmType; an empty input gives an empty array.
        /// </summary>
        private static DkmClrType[] GetDkmTypeArray(DkmClrAppDomain appDomain,
            Microsoft.VisualStudio.Debugger.Metadata.Type[] types)
        {
            var array = new DkmClrType[types.Length];
            for (int i = 0; i < types.Length; i++)
                array[i] = GetDkmType(appDomain, types[i]);
            return array;
        }

        /// <summary>
        /// Entry point for a compiled query: recognised format specifiers are folded into a
        /// possibly new inspection context first, so the rest of the evaluation sees the adjusted
        /// flags and radix.
        /// </summary>
        public void ExecuteInspectionQuery(DkmCompiledClrInspectionQuery query,
            DkmInspectionContext inspectionContext, DkmStackWalkFrame frame, string expressionName,
            DkmWorkList workList, VSDebugEngine.ClrInspector.EvaluationResultContinuation continuation)
        {
            ReadOnlyCollection<string> formatSpecifierOut;
            HandleFormatSpecifiers(ref inspectionContext, query.FormatSpecifiers, out formatSpecifierOut);
            var clrModuleInstance = (DkmClrModuleInstance)frame.ModuleInstance;
            dynamic inspectionSession = VisualStudioVilQueryProcessor.GetVisualStudioInspectionSession(inspectionContext);
            inspectionSession.GetQueryAssembly(frame, query);

            // The assembly that ExecuteQueryInternal interprets comes from the SolvaVex inspection
            // session tied to this helper's current session.
            var queryAssembly = SolvaVexInspectionSession.GetInstance(m_runtimeInstance, CurrentInspectionSession).GetQueryAssembly(frame, query);

            // The expression name is used as both the result name and the full name.
            this.ExecuteQueryInternal(queryAssembly, query.TypeName, query.MethodName, query.CompilationFlags, query.ResultCategory, query.Access,
                query.StorageType, query.TypeModifierFlags, query.CustomTypeInfo, inspectionContext, frame, expressionName, expressionName, formatSpecifierOut,
                workList, continuation);
        }

        /// <summary>
        /// The object ids the debugger knows and the interpreter does not yet: each is evaluated the
        /// debugger's way (Visual Studio's inspector holds its object), and the object at the address
        /// that gives gets the same id in the interpreter; then <paramref name="then"/> runs.
        /// </summary>
        public void ImportObjectIds(IEnumerable<DkmClrAlias> aliases, DkmInspectionContext inspectionContext, DkmStackWalkFrame frame,
            DkmWorkList workList, Action then)
        {
            // Picks the first object-id alias the interpreter's alias manager does not yet know;
            // aliases it already has are never re-evaluated.
            DkmClrAlias alias = aliases.FirstOrDefault(a => a.Kind == DkmClrAliasKind.ObjectId && !EvaluationServices.AliasManager.IsAlias(a.Name));
            // With nothing left to import, the callback runs synchronously on the caller's thread.
            if (alias == null)
            {
                then();
                return;
            }
            var expression = DkmLanguageExpression.Create(inspectionContext.Language, DkmEvaluationFlags.None, alias.FullName, null);
            // The alias's full name is evaluated asynchronously through the context's own
            // language, and the completion continues the import chain.
            inspectionContext.EvaluateExpression(workList, expression, frame, asyncResult =>
            {
                using (new TransitionToClrInspectorComponent())
                {
                    // A failed evaluation, or a success without an address, yields null here and
                    // that alias is simply not imported.
                    DkmDataAddress address = (asyncResult.ResultObject as DkmSuccessEvaluationResult)?.Address;
                    if (address != null)
                    {
                        EvaluationServices.AddObjectId(frame, alias.Name, address.Value);
                    }
                    // Recurses on the remaining aliases without the one just handled, so each
                    // alias is tried once and the chain ends when none remain. For example, with
                    // aliases $1 and $2, it evaluates $1, then $2, then calls then.
                    ImportObjectIds(aliases.Where(a => a != alias), inspectionContext, frame, workList, then);
                }
            });
        }

        private void ExecuteQueryInternal(Microsoft.VisualStudio.Debugger.Metadata.Assembly queryAssembly,
            string queryTypeName, string queryMethodName, DkmClrCompilationResultFlags queryCompilationFlags,
            DkmEvaluationResultCategory resultCategory, DkmEvaluationResultAccessType accessType,
            DkmEvaluationResultStorageType storageType, DkmEvaluationResultTypeModifierFlags typeModifierFlags,
            DkmClrCustomTypeInfo customTypeInfo, DkmInspectionContext inspectionContext,
            DkmStackWalkFrame frame, string resultName, string resultFullName,
            ReadOnlyCollection<string> additionalFormatSpecifiers, DkmWorkList workList, VSDebugEngine.ClrInspector.EvaluationResultContinuation continuation)
        {
            var clrModuleInstance = (DkmClrModuleInstance)frame.ModuleInstance;

            string failureReason;
            // The interpreter returns null on failure and reports why through failureReason.
            var vilEvaluationResult = this.EvaluationServices.InterpretInspectionQuery(inspectionContext.InspectionSession, workList, inspectionContext.EvaluationFlags, inspectionContext.FuncEvalFlags, inspectionContext.Timeout, frame, queryAssembly, resultName, queryTypeName, queryMethodName, queryCompilationFlags, resultCategory, accessType, storageType, typeModifierFlags, null, null, default(InspectionQueryUserContext), out failureReason);
            if (vilEvaluationResult != null)
            {
                this.ConvertVilEvaluationResultAsync(inspectionContext, frame, resultName, resultFullName, additionalFormatSpecifiers, vilEvaluationResult, customTypeInfo, workList, continuation);
            }
            else
            {
                // A failure still completes the continuation, with a failed result; a missing
                // reason becomes an empty message.
                continuation(
                    DkmFailedEvaluationResult.Create(inspectionContext, frame, resultName, resultFullName,
                     failureReason ?? string.Empty, DkmEvaluationResultFlags.None, null), null);
            }
        }

        /// <summary>
        /// The callback gets this helper so the interpreter can call back into the runtime state
        /// kept here; the culture is set before Concord initialisation.
        /// </summary>
        private Interpreter CreateInterpreter(DkmClrRuntimeInstance runtime)
        {
            var vilHostOptions = InterpreterOptions.Debugger;
            var interpreter = new Interpreter();
            IVilDebugEngineCallback vilDebugEngineCallback = new SolvaVexVilCallback(this);
            interpreter.SetCulture(DkmGlobalSettings.Culture);
            interpreter.InitializeForConcord(runtime, (int) vilHostOptions, vilDebugEngineCallback);
            return interpreter;
        }

        public void ConvertVilEvaluationResultAsync(DkmInspectionContext inspectionContext, DkmStackWalkFrame frame, 
            string resultName, string resultFullName, ReadOnlyCollection<string> additionalFormatSpecifiers, VilEvaluationResult evalResult, 
            DkmClrCustomTypeInfo customTypeInfo, DkmWorkList workList, VSDebugEngine.ClrInspector.EvaluationResultContinuation continuation)
        {
            // Normal results go through a DkmClrValue so that Concord's formatter produces the
            // display. Void results, or requests with NoFormatting, are built directly in the else
            // branch.
            if ((inspectionContext.EvaluationFlags & DkmEvaluationFlags.NoFormatting) == 0 && (evalResult.ValueFlags & DkmClrValueFlags.Void) == 0)
            {
                DkmClrValue dkmClrValue = SolvaVexClrValue.CreateDkmClrValue(this, inspectionContext, evalResult);
                // The declared type comes from the SolvaVexClrValue data item attached to the new
                // value, and the remaining format specifiers are passed on to the formatter.
                dkmClrValue.GetResult(workList, dkmClrValue.GetDataItem<SolvaVexClrValue>().EvalResult.DeclaredType, customTypeInfo, inspectionContext, additionalFormatSpecifiers, resultName, resultFullName, new DkmCompletionRoutine<DkmEvaluationAsyncResult>((DkmEvaluationAsyncResult asyncResult) =>
                {
                    DkmEvaluationResult evaluationResult;
                    // Reading Result can throw; the exception is handed to the continuation as its
                    // second argument instead of escaping the completion routine.
                    try
                    {
                        evaluationResult = asyncResult.Result;
                    }
                    catch (Exception ex)
                    {
                        continuation.Invoke(null, ex);
                        return;
                    }
                    continuation.Invoke(evaluationResult, null);
                }));
            }
            else
            {
                DkmDataAddress dkmDataAddress = null;
                // The address is attached only when the interpreter reports one, so values without
                // an address produce a result with a null address.
                if (evalResult.HasAddress)
                {
                    dkmDataAddress = DkmDataAddress.Create(this.m_runtimeInstance, evalResult.Address, null);
                }
                string valueString;
                string typeName;
                // A non-void result shown unformatted has empty value and type strings; a void
                // result shows "void" and, when a runtime type is known, its name.
                if ((evalResult.ValueFlags & DkmClrValueFlags.Void) == 0)
                {
                    valueString = string.Empty;
                    typeName = string.Empty;
                }
                else
                {
                    valueString = "void";
                    typeName = evalResult.RuntimeType != null ? inspectionContext.GetTypeName(evalResult.RuntimeType, customTypeInfo, additionalFormatSpecifiers) : string.Empty;
                }
                // The SolvaVexClrValue passed last keeps the interpreter result and this helper
                // with the Concord result for later use.
                DkmEvaluationResult result = DkmSuccessEvaluationResult.Create(inspectionContext, frame, resultName, resultFullName, 
                    evalResult.EvalFlags, valueString, typeName, typeName, evalResult.Category, evalResult.AccessType, 
                    evalResult.StorageType, evalResult.TypeModifierFlags, dkmDataAddress, null, 
                    null, new SolvaVexClrValue(evalResult, this));
                continuation.Invoke(result, null);
            }
        }

        /// <summary>
        /// Applies the format specifiers this method recognises to the context's flags and radix,
        /// and returns through formatSpecifiersOut those it does not recognise. Matching is
        /// ordinal, so "H" is not treated as "h". For example, ["h", "x"] sets radix 16 and yields
        /// ["x"].
        /// </summary>
        public static void HandleFormatSpecifiers(ref DkmInspectionContext inspectionContext,
            ReadOnlyCollection<string> formatSpecifiers, out ReadOnlyCollection<string> formatSpecifiersOut)
        {
            var unhandledSpecifiers = new System.Collections.Generic.List<string>(formatSpecifiers == null ? 0 : formatSpecifiers.Count);
            var evaluationFlags = inspectionContext.EvaluationFlags;
            var radix = inspectionContext.Radix;
            // A null list returns at once with the context and specifiers unchanged.
            formatSpecifiersOut = formatSpecifiers;
            if (formatSpecifiers == null) return;
            foreach (var specifier in formatSpecifiers)
            {
                if (string.Equals(specifier, "ac", StringComparison.Ordinal))
                {
                    evaluationFlags &= ~DkmEvaluationFlags.NoFuncEval;
                }
                else if (string.Equals(specifier, "d", StringComparison.Ordinal))
                {
                    radix = 10U;
                }
                else if (string.Equals(specifier, "dynamic", StringComparison.Ordinal))
                {
                    evaluationFlags |= DkmEvaluationFlags.DynamicView;
                }
                else if (string.Equals(specifier, "h", StringComparison.Ordinal))
                {
                    radix = 16U;
                }
                else if (string.Equals(specifier, "nq", StringComparison.Ordinal))
                {
                    evaluationFlags |= DkmEvaluationFlags.NoQuotes;
                }
                else if (string.Equals(specifier, "hidden", StringComparison.Ordinal))
                {
                    evaluationFlags &= ~DkmEvaluationFlags.HideNonPublicMembers;
                }
                else if (string.Equals(specifier, "raw", StringComparison.Ordinal))
                {
                    evaluationFlags |= DkmEvaluationFlags.ShowValueRaw;
                }
                else if (string.Equals(specifier, "results", StringComparison.Ordinal))
                {
                    evaluationFlags |= DkmEvaluationFlags.ResultsOnly;
                }
                else if (string.Equals(specifier, "emulator", StringComparison.Ordinal))
                {
                    evaluationFlags &= ~DkmEvaluationFlags.ForceRealFuncEval;
                }
                else if (string.Equals(specifier, "nse", StringComparison.Ordinal))
                {
                    // "nse" both drops forced real function evaluation and asks for no side
                    // effects.
                    evaluationFlags &= ~DkmEvaluationFlags.ForceRealFuncEval;
                    evaluationFlags |= DkmEvaluationFlags.NoSideEffects;
                }
                else
                {
                    unhandledSpecifiers.Add(specifier);
                }
            }
            // If nothing was recognised, the original context and the original specifier
            // collection are kept and no new context is created.
            if (unhandledSpecifiers.Count == formatSpecifiers.Count) return;
            // Every other context property is copied, so only the evaluation flags and radix
            // differ from the caller's context.
            inspectionContext = DkmInspectionContext.Create(inspectionContext.InspectionSession, inspectionContext.RuntimeInstance, inspectionContext.Thread, inspectionContext.Timeout, evaluationFlags, inspectionContext.FuncEvalFlags, radix, inspectionContext.Language, inspectionContext.ReturnValue);
            formatSpecifiersOut = new ReadOnlyCollection<string>(unhandledSpecifiers);
        }

        /// <summary>
        /// Concord calls this when the runtime instance that owns the data item closes, which
        /// releases the session and the interpreter.
        /// </summary>
        protected override void OnClose()
        {
            this.Dispose();
        }

        /// <summary>
        /// Clears each field after releasing it, so a second call does nothing and a later property
        /// read would create fresh objects.
        /// </summary>
        public void Dispose()
        {
            if (m_inspectionSession != null)
            {
                m_inspectionSession.Close();
                m_inspectionSession = null;
            }
            if (m_interpreter == null) return;
            m_interpreter.Dispose();
            m_interpreter = null;
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type GetLmrType(DkmClrType dkmType)
        {
            return TypeSystem.GetLmrType(dkmType);
        }

        /// <summary>
        /// Returns the cached info for the type or creates and caches one under the lock; the first
        /// call only creates the dictionary and skips the lookup, since it is empty.
        /// </summary>
        internal SolvaVexTypeInfo GetTypeInfo(DkmClrType dkmType)
        {
            lock (m_lock)
            {
                SolvaVexTypeInfo info = null;

                if (m_typeInfoDictionary == null)
                {
                    m_typeInfoDictionary = new DkmClrTypeDictionary<SolvaVexTypeInfo>();
                }
                else if (m_typeInfoDictionary.TryGetValue(dkmType, out info))
                {
                    return info;
                }

                info = new SolvaVexTypeInfo(dkmType);
                m_typeInfoDictionary.Add(dkmType, info);
                return info;
            }
        }

        /// <summary>
        /// Replaces the dictionary instead of clearing it, so any info already handed out stays
        /// valid but is no longer returned.
        /// </summary>
        public void ClearTypeInfoCache()
        {
            lock (m_lock)
            {
                m_typeInfoDictionary = new DkmClrTypeDictionary<SolvaVexTypeInfo>();
            }
        }

        /// <summary>
        /// The interpreter is notified only if it exists, and the session is closed so that nothing
        /// inspected during the last stop is reused after the debuggee runs.
        /// </summary>
        internal void OnProcessContinue()
        {
            if (m_interpreter != null)
            {
                m_interpreter.OnDebugTargetContinue();
            }
            if (m_inspectionSession != null)
            {
                m_inspectionSession.Close();
                m_inspectionSession = null;
            }
        }

        public bool IsVilInitialized
        {
            get { return m_interpreter != null; }
        }

        /// <summary>
        /// The flag is set even when no interpreter exists yet, and the interpreter, if created, is
        /// told that the process exited.
        /// </summary>
        public void OnProcessExit()
        {
            if (m_fProcessExited) return;
            m_fProcessExited = true;
            if (m_interpreter == null) return;
            m_interpreter.SetProcessExited();
        }
    }
}
