using System;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.ComponentInterfaces;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio.VIL.Common;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// Runs inspection queries with SolvaVex's own interpreter (one per CLR runtime, kept by
    /// SolvaVexVilHelper), which evaluates without side effects in the debuggee. Locals and aliases
    /// are not expressions: Visual Studio's inspector answers those; the object ids among its aliases
    /// are handed to the interpreter before a query runs.
    /// </summary>
    public class SolvaVexVilQueryProcessor : IDkmClrInspectionQueryProcessor
    {
        private readonly VisualStudioVilQueryProcessor _visualStudioVIL = new VisualStudioVilQueryProcessor();

        public void Execute(DkmCompiledClrInspectionQuery query, DkmWorkList workList,
            DkmInspectionContext inspectionContext, DkmILContext iLContext,
            string expressionName, DkmCompletionRoutine<DkmExecuteClrInspectionQueryAsyncResult> completionRoutine)
        {
            var runtimeInstance = (DkmClrRuntimeInstance)inspectionContext.RuntimeInstance;
            var helper = SolvaVexVilHelper.GetOrCreateInstance(runtimeInstance);
            // The query may run later, once the ids are read: what it throws then is its result, as QueryProcessor.Execute makes it.
            helper.ImportObjectIds(_visualStudioVIL.GetAliases(runtimeInstance, inspectionContext), inspectionContext, iLContext.StackFrame, workList, () =>
            {
                try
                {
                    helper.ExecuteInspectionQuery(query, inspectionContext, iLContext.StackFrame, expressionName, workList,
                        (result, exception) => completionRoutine(exception == null
                            ? new DkmExecuteClrInspectionQueryAsyncResult(result)
                            : DkmExecuteClrInspectionQueryAsyncResult.CreateErrorResult(exception)));
                }
                catch (Exception e)
                {
                    completionRoutine(DkmExecuteClrInspectionQueryAsyncResult.CreateErrorResult(e));
                }
            });
        }

        public void GetLocalValues(DkmCompiledClrLocalsQuery compiledClrLocalsQuery, DkmWorkList workList,
            DkmInspectionContext inspectionContext, DkmILContext iLContext,
            int firstLocalIndex, int count,
            DkmCompletionRoutine<DkmGetLocalValuesAsyncResult> completionRoutine)
        {
            _visualStudioVIL.GetLocalValues(compiledClrLocalsQuery, workList, inspectionContext, iLContext,
                firstLocalIndex, count, completionRoutine);
        }

        public ReadOnlyCollection<DkmClrAlias> GetAliases(DkmClrRuntimeInstance runtimeInstance, DkmInspectionContext inspectionContext)
        {
            return _visualStudioVIL.GetAliases(runtimeInstance, inspectionContext);
        }
    }

    /// <summary>
    /// Hands queries to Visual Studio's own CLR inspector (and its interpreter).
    /// </summary>
    public class VisualStudioVilQueryProcessor : IDkmClrInspectionQueryProcessor
    {
        /// <summary>
        /// Visual Studio's inspection session for the context (its own query assemblies live there).
        /// </summary>
        public static dynamic GetVisualStudioInspectionSession(DkmInspectionContext inspectionContext)
        {
            return Utils.GetClrInspectorEntrypoint().GetInspectionSession(inspectionContext);
        }

        public void Execute(DkmCompiledClrInspectionQuery query, DkmWorkList workList,
            DkmInspectionContext inspectionContext, DkmILContext iLContext,
            string expressionName, DkmCompletionRoutine<DkmExecuteClrInspectionQueryAsyncResult> completionRoutine)
        {
            Utils.GetClrInspectorEntrypoint().Execute(query, workList, inspectionContext, iLContext, expressionName, completionRoutine);
        }

        public void GetLocalValues(DkmCompiledClrLocalsQuery compiledClrLocalsQuery, DkmWorkList workList,
            DkmInspectionContext inspectionContext, DkmILContext iLContext,
            int firstLocalIndex, int count,
            DkmCompletionRoutine<DkmGetLocalValuesAsyncResult> completionRoutine)
        {
            Utils.GetClrInspectorEntrypoint().GetLocalValues(compiledClrLocalsQuery, workList, inspectionContext, iLContext,
                firstLocalIndex, count, completionRoutine);
        }

        public ReadOnlyCollection<DkmClrAlias> GetAliases(DkmClrRuntimeInstance runtimeInstance, DkmInspectionContext inspectionContext)
        {
            return Utils.GetClrInspectorEntrypoint().GetAliases(runtimeInstance, inspectionContext);
        }
    }

    /// <summary>
    /// Around a value callback that may run a real function evaluation (the debuggee runs): the
    /// interpreter's picture of the debuggee is stale afterwards, so it is reset as on a continue.
    /// </summary>
    internal sealed class ResetSolvaVexVILIfSuspectingFuncEval : IDisposable
    {
        private readonly DkmClrRuntimeInstance m_runtimeInstance;

        public ResetSolvaVexVILIfSuspectingFuncEval(DkmClrValue clrValue, DkmInspectionContext inspectionContext)
        {
            if ((inspectionContext.EvaluationFlags & (DkmEvaluationFlags.NoSideEffects | DkmEvaluationFlags.NoFuncEval)) == 0)
            {
                m_runtimeInstance = inspectionContext.RuntimeInstance as DkmClrRuntimeInstance;
            }
        }

        public void Dispose()
        {
            if (m_runtimeInstance != null && SolvaVexVilHelper.GetOrCreateInstance(m_runtimeInstance) is { IsVilInitialized: true } helper)
            {
                helper.OnProcessContinue();
            }
        }
    }
}
