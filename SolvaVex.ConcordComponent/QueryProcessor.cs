/*
 * Sits in front of the CLR inspection pipeline as a Concord component and decides, call by call,
 * whether the SolvaVex interpreter or the Visual Studio inspector handles the work. Query
 * execution is routed by a ",nse" suffix on the expression name. Value operations such as
 * ToString, member access, array elements and proxies are routed by whether the incoming
 * DkmClrValue already has a SolvaVexClrValue attached. Module load, unload, modify and
 * symbols-loaded events, plus process continue and exit, go to the per-runtime instance from
 * SolvaVexVilHelper so its interpreter follows the debuggee's modules and run state. Every public
 * interface method runs inside a TransitionToClrInspectorComponent scope, and most of them log
 * failures and rethrow them wrapped.
 */
using SharedCode;
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Clr.NativeCompilation;
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.DefaultPort;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio.Debugger.Symbols;
using Microsoft.VisualStudio.VIL.Common;
using Microsoft.VisualStudio.VIL.VisualStudioHost;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using VSDebugEngine.ClrInspector;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// One object serves several Concord interfaces at once. The query-processor and value-callback
    /// methods do the routing, and the notification methods only forward events to interpreter
    /// state.
    /// </summary>
    public class QueryProcessor : IDkmClrInspectionQueryProcessor,
        IDkmModuleInstanceLoadNotification,
        IDkmModuleModifiedNotification,
        IDkmClrValueInspectionCallback,
        IDkmModuleInstanceUnloadNotification,
        IDkmModuleSymbolsLoadedNotification,
        IDkmProcessContinueNotification,
        IDkmProcessExitNotification
    {
        /// <summary>
        /// Used only by Execute, and only for expressions that carry the ,nse suffix.
        /// </summary>
        private readonly SolvaVexVilQueryProcessor _solvaVexVilVIL = new SolvaVexVilQueryProcessor();
        /// <summary>
        /// Takes untagged Execute calls and every GetLocalValues and GetAliases call.
        /// </summary>
        private readonly VisualStudioVilQueryProcessor _visualStudioVIL = new VisualStudioVilQueryProcessor();

        /// <summary>
        /// AssemblyRedirector.Register runs in the constructor, so it has run before any interface
        /// method on this instance is called.
        /// </summary>
        public QueryProcessor()
        {
            AssemblyRedirector.Register();
        }
        
        /// <summary>
        /// The processor is chosen from the expression name. Spaces are stripped only for the test,
        /// so "x , nse" becomes "x,nse" and goes to the SolvaVex processor, while "x,nsex" or plain
        /// "x" goes to the Visual Studio one. The original, unstripped name is what gets passed on.
        /// </summary>
        public void Execute(
            DkmCompiledClrInspectionQuery query, DkmWorkList workList, 
            DkmInspectionContext inspectionContext, DkmILContext iLContext,
            string expressionName, DkmCompletionRoutine<DkmExecuteClrInspectionQueryAsyncResult> completionRoutine)
        {
            try
            {
                IDkmClrInspectionQueryProcessor underlyingVIL = expressionName.Replace(" ", "").EndsWith(",nse") ? (IDkmClrInspectionQueryProcessor) _solvaVexVilVIL : _visualStudioVIL;
                using (new TransitionToClrInspectorComponent())
                    underlyingVIL.Execute(query, workList, inspectionContext, iLContext, expressionName, completionRoutine);
            }
            catch (Exception ex)
            {
                // A failure is reported through the completion routine as an error result rather
                // than thrown, so the caller waiting on the routine still gets an answer. This
                // covers errors from the choice, the transition scope, or a synchronous throw from
                // the chosen processor.
                completionRoutine.Invoke(DkmExecuteClrInspectionQueryAsyncResult.CreateErrorResult(ex));
            }
        }

        /// <summary>
        /// Locals always go to the Visual Studio processor, whatever expression tag is in use;
        /// firstLocalIndex and count pass through unchanged.
        /// </summary>
        public void GetLocalValues(DkmCompiledClrLocalsQuery compiledClrLocalsQuery, DkmWorkList workList,
            DkmInspectionContext inspectionContext, DkmILContext iLContext, 
            int firstLocalIndex, int count,
            DkmCompletionRoutine<DkmGetLocalValuesAsyncResult> completionRoutine)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                    _visualStudioVIL.GetLocalValues(compiledClrLocalsQuery, workList, inspectionContext, iLContext,
                        firstLocalIndex, count, completionRoutine);
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                // The original exception is kept as the inner exception, so callers see the
                // generic message with the real cause underneath; the same pattern repeats in the
                // methods below.
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        public ReadOnlyCollection<DkmClrAlias> GetAliases(DkmClrRuntimeInstance runtimeInstance, DkmInspectionContext inspectionContext)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                    return _visualStudioVIL.GetAliases(runtimeInstance, inspectionContext);
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        public void OnModuleInstanceLoad(DkmModuleInstance moduleInstance, DkmWorkList workList,
            DkmEventDescriptorS eventDescriptor)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                {
                    // Only CLR modules reach the interpreter; any other module kind returns
                    // without touching an instance.
                    if (!(moduleInstance is DkmClrModuleInstance clrModule)) return;
                    var instance = SolvaVexVilHelper.GetOrCreateInstance(clrModule.RuntimeInstance);
                    instance.VilInterpreter.OnModuleLoad(clrModule.GetCorObject());
                    // The type info cache is cleared on every CLR module load, and only after the
                    // interpreter has been told about the new module.
                    instance.ClearTypeInfoCache();
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }
        public void OnModuleInstanceUnload(DkmModuleInstance moduleInstance, DkmWorkList workList,
            DkmEventDescriptor eventDescriptor)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                {
                    // Unload mirrors load but leaves the type info cache as it is.
                    if (!(moduleInstance is DkmClrModuleInstance clrModule)) return;
                    SolvaVexVilHelper.GetOrCreateInstance(clrModule.RuntimeInstance).VilInterpreter.OnModuleUnload(clrModule.GetCorObject());
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }
        public void OnModuleModified(DkmModuleInstance moduleInstance)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                {
                    // A destroyed process is rejected before the cast. The cast is unconditional,
                    // so a non-CLR module raises InvalidCastException, which the catch below logs
                    // and wraps.
                    VerifyProcessAlive(moduleInstance);
                    var clrModule = (DkmClrModuleInstance)moduleInstance;
                    SolvaVexVilHelper.GetOrCreateInstance(clrModule.RuntimeInstance).VilInterpreter.OnModuleModified(clrModule.GetCorObject());
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        /// <summary>
        /// Served entirely by the Visual Studio inspector entry point; there is no SolvaVex branch,
        /// and the input is a type rather than a value.
        /// </summary>
        public ReadOnlyCollection<DkmClrEvalAttribute> GetEvalAttributes(DkmClrType dkmType)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                    return Utils.GetClrInspectorEntrypoint().GetEvalAttributes(dkmType);
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }
        
        /// <summary>
        /// Returns the SolvaVexClrValue attached to the DkmClrValue when one exists. Otherwise it
        /// returns the inspector's own value object, stored in the container under the ClrValue
        /// type name. Callers test the result with "is SolvaVexClrValue" to pick a handler. A dead
        /// process throws DkmException before either lookup.
        /// </summary>
        private static object GetAppropriateValue(DkmClrValue clrValue)
        {
            VerifyProcessAlive(clrValue);

            object ozValue = SolvaVexClrValue.TryGetExistingInstance(clrValue);
            return ozValue ?? Utils.GetDataItemFromContainer(clrValue, "VSDebugEngine.ClrInspector.ClrValue");
        }

        [DkmReportNonFatalWatsonException(ExcludeExceptionType = typeof(InvalidOperationException))]
        public DkmClrValue GetArrayElement(DkmClrValue clrValue, int[] indices, DkmInspectionContext inspectionContext)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                {
                    // Unlike the other methods, a failure here is logged without the error
                    // notification UI and becomes a null element instead of an exception; this
                    // includes the process-destroyed case.
                    var solvaVexValue = GetAppropriateValue(clrValue);

                    if (solvaVexValue is SolvaVexClrValue ozValue)
                        return ozValue.GetArrayElement(indices, inspectionContext);

                    return (DkmClrValue) Utils.GetClrInspectorEntrypoint().GetArrayElement(solvaVexValue, indices,
                        inspectionContext);
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                return null;
            }
        }

        [DkmReportNonFatalWatsonException(ExcludeExceptionType = typeof(InvalidOperationException))]
        public DkmClrValue Dereference(DkmClrValue clrValue, DkmInspectionContext inspectionContext)
        {
            try
            {
                // The transition scope is entered first and the reset scope second. On exit the
                // reset is therefore disposed first, while still inside the transition.
                using (new TransitionToClrInspectorComponent())
                using (new ResetSolvaVexVILIfSuspectingFuncEval(clrValue, inspectionContext))
                {
                    var value = GetAppropriateValue(clrValue);
                    if (value is SolvaVexClrValue ozValue)
                        return ozValue.Dereference(inspectionContext);
                    // A non-SolvaVex value is passed to the inspector as the object from the
                    // container, not as the DkmClrValue itself, and the result is cast back to
                    // DkmClrValue.
                    return (DkmClrValue) Utils.GetClrInspectorEntrypoint()
                        .Dereference(value, inspectionContext);
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error", e);
                throw new Exception("Could not evaluate ToString", e);
            }
        }

        public string EvaluateToString(DkmClrValue clrValue, DkmInspectionContext inspectionContext)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                using (new ResetSolvaVexVILIfSuspectingFuncEval(clrValue, inspectionContext))
                {
                    VerifyProcessAlive(clrValue);

                    // The attached value is looked up directly rather than through
                    // GetAppropriateValue. When neither a SolvaVex value nor an inspector value is
                    // attached, the method returns null instead of calling the inspector.
                    var ozValue = SolvaVexClrValue.TryGetExistingInstance(clrValue);

                    if (ozValue != null)
                        return ozValue.EvaluateToString(inspectionContext);

                    var clrInspectorValue =
                        Utils.GetDataItemFromContainer(clrValue, "VSDebugEngine.ClrInspector.ClrValue");

                    return clrInspectorValue != null
                        ? (string) Utils.GetClrInspectorEntrypoint()
                            .EvaluateToString(clrInspectorValue, inspectionContext)
                        : null;
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        public void EvaluateDebuggerDisplayString(DkmClrValue clrValue, DkmWorkList workList, 
            DkmInspectionContext inspectionContext, DkmClrType targetType, string formatString,
            DkmCompletionRoutine<DkmEvaluateDebuggerDisplayStringAsyncResult> completionRoutine)
        {
            try
            {
                // Both branches finish through completionRoutine. A synchronous exception instead
                // escapes to the catch and is thrown wrapped, so it never reaches the routine.
                using (new TransitionToClrInspectorComponent())
                using (new ResetSolvaVexVILIfSuspectingFuncEval(clrValue, inspectionContext))
                {
                    var value = GetAppropriateValue(clrValue);
                    // The interpreter evaluates no DebuggerDisplay strings, and VS's inspector can't use its values.
                    if (value is SolvaVexClrValue)
                        completionRoutine(DkmEvaluateDebuggerDisplayStringAsyncResult.CreateErrorResult(
                            new NotSupportedException("DebuggerDisplay is not evaluated without side effects")));
                    else
                        Utils.GetClrInspectorEntrypoint().EvaluateDebuggerDisplayString(value, formatString, 
                            targetType, inspectionContext, workList, completionRoutine);
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        [DkmReportNonFatalWatsonException(ExcludeExceptionType = typeof(InvalidOperationException))]
        public DkmClrValue GetMemberValue(DkmClrValue clrValue, string memberName, int memberType,
            string parentTypeName, DkmInspectionContext inspectionContext)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                using (new ResetSolvaVexVILIfSuspectingFuncEval(clrValue, inspectionContext))
                {
                    VerifyProcessAlive(clrValue);

                    // Like EvaluateToString, the attached value is looked up here. When none
                    // exists, the container item is handed straight to the inspector, even if the
                    // lookup found nothing.
                    var ozValue = SolvaVexClrValue.TryGetExistingInstance(clrValue);

                    if (ozValue != null)
                        return ozValue.GetMemberValue(memberName, memberType, parentTypeName, inspectionContext);

                    return (DkmClrValue) Utils.GetClrInspectorEntrypoint()
                        .GetMemberValue(
                            Utils.GetDataItemFromContainer(clrValue, "VSDebugEngine.ClrInspector.ClrValue"),
                            memberName, memberType, parentTypeName, inspectionContext);
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        [DkmReportNonFatalWatsonException(ExcludeExceptionType = typeof(InvalidOperationException))]
        public DkmClrValue InstantiateProxyType(DkmClrValue clrValue, DkmInspectionContext inspectionContext, DkmClrType proxyType)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                using (new ResetSolvaVexVILIfSuspectingFuncEval(clrValue, inspectionContext))
                {
                    // The two handlers take their arguments in different orders: the SolvaVex
                    // value gets (proxyType, context), while the inspector gets (value, proxyType,
                    // context).
                    var value = GetAppropriateValue(clrValue);
                    if (value is SolvaVexClrValue ozValue)
                        return ozValue.InstantiateProxyType(proxyType, inspectionContext);
                    return (DkmClrValue) Utils.GetClrInspectorEntrypoint()
                        .InstantiateProxyType(value, proxyType, inspectionContext);
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        [DkmReportNonFatalWatsonException(ExcludeExceptionType = typeof(InvalidOperationException))]
        public DkmClrValue InstantiateResultsViewProxy(DkmClrValue clrValue, DkmInspectionContext inspectionContext, DkmClrType enumerableType)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                using (new ResetSolvaVexVILIfSuspectingFuncEval(clrValue, inspectionContext))
                {
                    // Same routing as InstantiateProxyType, with the enumerable type in place of
                    // the proxy type.
                    var value = GetAppropriateValue(clrValue);
                    if (value is SolvaVexClrValue ozValue)
                        return ozValue.InstantiateResultsViewProxy(enumerableType, inspectionContext);
                    return (DkmClrValue) Utils.GetClrInspectorEntrypoint()
                        .InstantiateResultsViewProxy(
                            value, enumerableType, inspectionContext);
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        [DkmReportNonFatalWatsonException(ExcludeExceptionType = typeof(InvalidOperationException))]
        public DkmClrValue InstantiateDynamicViewProxy(DkmClrValue clrValue, DkmInspectionContext inspectionContext)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                using (new ResetSolvaVexVILIfSuspectingFuncEval(clrValue, inspectionContext))
                {
                    // Only the value and the context are needed here, so both handlers receive the
                    // same pair.
                    var value = GetAppropriateValue(clrValue);
                    if (value is SolvaVexClrValue ozValue)
                        return ozValue.InstantiateDynamicViewProxy(inspectionContext);
                    return (DkmClrValue) Utils.GetClrInspectorEntrypoint()
                        .InstantiateDynamicViewProxy(
                            value, inspectionContext);
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        /// <summary>
        /// All overloads resolve to the owning DkmProcess and share one check. An unloaded process
        /// throws DkmException with E_PROCESS_DESTROYED, which the callers' catch blocks log and
        /// wrap, or which GetArrayElement turns into null.
        /// </summary>
        private static void VerifyProcessAlive(DkmClrValue value) => VerifyProcessAlive(value.InspectionSession.Process);
        private static void VerifyProcessAlive(DkmModuleInstance moduleInstance) => VerifyProcessAlive(moduleInstance.Process);
        private static void VerifyProcessAlive(DkmRuntimeInstance runtimeInstance) =>
            VerifyProcessAlive(runtimeInstance.Process);
        private static void VerifyProcessAlive(DkmProcess process)
        {
            if (process.IsUnloaded)
                throw new DkmException(DkmExceptionCode.E_PROCESS_DESTROYED);
        }

        public void OnModuleSymbolsLoaded(DkmModuleInstance moduleInstance, DkmModule module, bool isReload, 
            DkmWorkList workList, DkmEventDescriptor eventDescriptor)
        {
            try
            {
                using (new TransitionToClrInspectorComponent())
                {
                    // Plain CLR modules do nothing here, because OnModuleInstanceLoad already
                    // feeds those to the interpreter. Only native-compiled container modules are
                    // unpacked, and every other kind returns.
                    if (moduleInstance.TagValue != DkmModuleInstance.Tag.ClrModuleInstance)
                        if (moduleInstance.TagValue == DkmModuleInstance.Tag.ClrNcContainerModuleInstance)
                        {
                            var container = (DkmClrNcContainerModuleInstance) moduleInstance;
                            var subModules = container.GetEmbeddedModules();
                            var interpreter = SolvaVexVilHelper.GetOrCreateInstance(container.RuntimeInstance).VilInterpreter;
                            // Each embedded module is announced to the interpreter as a load.
                            // isReload is not consulted, so a reload announces the same modules
                            // again. Unlike OnModuleInstanceLoad, the type info cache is not
                            // cleared here.
                            foreach (var dkmClrNcModuleInstance in subModules)
                                interpreter.OnModuleLoad(dkmClrNcModuleInstance.GetCorObject());
                        }
                        else
                        {
                            return;
                        }
                }
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        public void OnProcessContinue(DkmProcess process)
        {
            try
            {
                // Only runtimes whose instance reports IsVilInitialized are told the process
                // continued. Non-CLR runtimes and a null instance both fail the pattern and are
                // skipped.
                using (new TransitionToClrInspectorComponent())
                    foreach (var runtime in process.GetRuntimeInstances())
                        if (runtime is DkmClrRuntimeInstance clrRuntime &&
                            SolvaVexVilHelper.GetOrCreateInstance(clrRuntime) is { IsVilInitialized: true } instance)
                             instance.OnProcessContinue();
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }

        public void OnProcessExit(DkmProcess process, int exitCode, DkmEventDescriptor eventDescriptor)
        {
            try
            {
                // Exit notifies every non-null instance on a CLR runtime, whether its VIL is
                // initialized or not, which differs from the filter used on continue.
                using (new TransitionToClrInspectorComponent())
                    foreach (var runtime in process.GetRuntimeInstances())
                        if (runtime is DkmClrRuntimeInstance clrRuntime && SolvaVexVilHelper.GetOrCreateInstance(clrRuntime) is {} instance)
                            instance.OnProcessExit();
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Error in QueryProcessor", e);
                throw new Exception("Error in QueryProcessor", e);
            }
        }
    }
}
