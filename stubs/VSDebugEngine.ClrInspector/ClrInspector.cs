// Stand-in for Visual Studio's CLR inspector component (namespace VSDebugEngine.ClrInspector), which
// ships only inside Visual Studio's debug engine and is not served. It holds what SolvaVex's Concord
// component uses: the continuation its query execution reports through, and, reached by reflection
// as Visual Studio's own is, the inspector's entry point and the data item it keeps on each value.
// The inspector itself (Visual Studio's expression evaluation) is a host: it is not rebuilt here, so
// the entry point refuses every evaluation. Its inspection session loads no query assembly (SolvaVex's
// component loads the query for its own interpreter and uses none of the inspector's), and it knows
// no aliases, as a debugger with no object ids.
using System;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;

namespace VSDebugEngine.ClrInspector
{
    /// <summary>
    /// Receives the result of an inspection query, or the exception that ended it.
    /// </summary>
    public delegate void EvaluationResultContinuation(DkmEvaluationResult result, Exception exception);

    /// <summary>
    /// What the inspector keeps on each DkmClrValue it made.
    /// </summary>
    internal sealed class ClrValue : DkmDataItem
    {
    }

    /// <summary>
    /// The inspector's inspection session for one DkmInspectionSession.
    /// </summary>
    internal sealed class InspectionSession
    {
        internal object GetQueryAssembly(DkmStackWalkFrame frame, DkmCompiledClrInspectionQuery query)
        {
            return null;
        }
    }

    /// <summary>
    /// The inspector component's entry point.
    /// </summary>
    internal sealed class Entrypoint
    {
        /// <summary>
        /// The component id the inspector registers under (Visual Studio's own .vsdconfig names the
        /// real one); SolvaVex's component switches to it before running the inspector's code.
        /// </summary>
        internal static readonly Guid ComponentId = new Guid("6D2D5A45-0D43-4E5B-9D1C-4B7B37C0A5E1");

        internal static NotSupportedException HostOnly()
        {
            return new NotSupportedException("Visual Studio's CLR inspector runs only inside Visual Studio's debug engine.");
        }

        internal void Execute(DkmCompiledClrInspectionQuery query, DkmWorkList workList, DkmInspectionContext inspectionContext,
            DkmILContext ilContext, string expressionName, DkmCompletionRoutine<DkmExecuteClrInspectionQueryAsyncResult> completionRoutine)
        {
            throw HostOnly();
        }

        internal void GetLocalValues(DkmCompiledClrLocalsQuery query, DkmWorkList workList, DkmInspectionContext inspectionContext,
            DkmILContext ilContext, int firstLocalIndex, int count, DkmCompletionRoutine<DkmGetLocalValuesAsyncResult> completionRoutine)
        {
            throw HostOnly();
        }

        internal ReadOnlyCollection<DkmClrAlias> GetAliases(DkmClrRuntimeInstance runtimeInstance, DkmInspectionContext inspectionContext)
        {
            return new ReadOnlyCollection<DkmClrAlias>(new DkmClrAlias[0]);
        }

        internal InspectionSession GetInspectionSession(DkmInspectionContext inspectionContext)
        {
            return new InspectionSession();
        }

        internal ReadOnlyCollection<DkmClrEvalAttribute> GetEvalAttributes(DkmClrType type)
        {
            throw HostOnly();
        }

        internal DkmClrValue GetArrayElement(object value, int[] indices, DkmInspectionContext inspectionContext)
        {
            throw HostOnly();
        }

        internal DkmClrValue Dereference(object value, DkmInspectionContext inspectionContext)
        {
            throw HostOnly();
        }

        internal string EvaluateToString(object value, DkmInspectionContext inspectionContext)
        {
            throw HostOnly();
        }

        internal void EvaluateDebuggerDisplayString(object value, string formatString, DkmClrType targetType,
            DkmInspectionContext inspectionContext, DkmWorkList workList,
            DkmCompletionRoutine<DkmEvaluateDebuggerDisplayStringAsyncResult> completionRoutine)
        {
            throw HostOnly();
        }

        internal DkmClrValue GetMemberValue(object value, string memberName, int memberType, string parentTypeName,
            DkmInspectionContext inspectionContext)
        {
            throw HostOnly();
        }

        internal DkmClrValue InstantiateProxyType(object value, DkmClrType proxyType, DkmInspectionContext inspectionContext)
        {
            throw HostOnly();
        }

        internal DkmClrValue InstantiateResultsViewProxy(object value, DkmClrType enumerableType, DkmInspectionContext inspectionContext)
        {
            throw HostOnly();
        }

        internal DkmClrValue InstantiateDynamicViewProxy(object value, DkmInspectionContext inspectionContext)
        {
            throw HostOnly();
        }
    }
}
