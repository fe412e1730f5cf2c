/*
 * Wraps each interpreter result the debug engine sees in a DkmClrValue that carries it as a data
 * item. Later requests on that value (its string, a member, an array element, a dereference or a
 * proxy) then go back to the runtime's helper's evaluation services instead of the engine's own
 * evaluator. Each such request returns a new DkmClrValue built by CreateDkmClrValue, which
 * attaches a fresh SolvaVexClrValue, so children keep being answered the same way. When the engine
 * closes a value, its result is disposed.
 */
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.VisualStudioHost;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// Rides on each DkmClrValue SolvaVex's interpreter produced: the interpreter's result for it,
    /// so that its string, its members, elements and proxies are evaluated by the same interpreter,
    /// without side effects. Closing the value releases the result.
    /// </summary>
    public class SolvaVexClrValue : DkmDataItem
    {
        /// <summary>
        /// The helper of the runtime that produced the result; its EvaluationServices answer every
        /// request below.
        /// </summary>
        private readonly SolvaVexVilHelper m_helper;

        public SolvaVexClrValue(VilEvaluationResult evalResult, SolvaVexVilHelper helper)
        {
            EvalResult = evalResult;
            m_helper = helper;
        }

        public VilEvaluationResult EvalResult { get; }

        /// <summary>
        /// Null when the value carries no SolvaVexClrValue, that is, when it was not built by
        /// CreateDkmClrValue.
        /// </summary>
        public static SolvaVexClrValue TryGetExistingInstance(DkmClrValue clrValue)
        {
            return clrValue.GetDataItem<SolvaVexClrValue>();
        }

        public string EvaluateToString(DkmInspectionContext inspectionContext)
        {
            return m_helper.EvaluationServices.EvaluateToString(inspectionContext, EvalResult);
        }

        /// <summary>
        /// memberType arrives as an int and is cast to MemberTypes; a member the services do not
        /// find gives null rather than a value.
        /// </summary>
        public DkmClrValue GetMemberValue(string memberName, int memberType, string parentTypeName, DkmInspectionContext inspectionContext)
        {
            VilEvaluationResult member = m_helper.EvaluationServices.GetMemberValue(inspectionContext, EvalResult, parentTypeName, (MemberTypes)memberType, memberName);
            return member == null ? null : CreateDkmClrValue(m_helper, inspectionContext, member);
        }

        public DkmClrValue GetArrayElement(int[] indices, DkmInspectionContext inspectionContext)
        {
            // The element is wrapped like any other result, so expanding it further stays in the
            // interpreter.
            return CreateDkmClrValue(m_helper, inspectionContext, m_helper.EvaluationServices.GetArrayElement(EvalResult, indices));
        }

        public DkmClrValue Dereference(DkmInspectionContext inspectionContext)
        {
            return CreateDkmClrValue(m_helper, inspectionContext, m_helper.EvaluationServices.Dereference(EvalResult, inspectionContext));
        }

        public DkmClrValue InstantiateProxyType(DkmClrType proxyType, DkmInspectionContext inspectionContext)
        {
            VilEvaluationResult proxy = m_helper.EvaluationServices.InstantiateProxyType(inspectionContext, EvalResult, proxyType);
            return proxy == null ? null : CreateDkmClrValue(m_helper, inspectionContext, proxy);
        }

        public DkmClrValue InstantiateResultsViewProxy(DkmClrType enumerableType, DkmInspectionContext inspectionContext)
        {
            VilEvaluationResult proxy = m_helper.EvaluationServices.InstantiateResultsViewProxy(inspectionContext, EvalResult, enumerableType);
            return proxy == null ? null : CreateDkmClrValue(m_helper, inspectionContext, proxy);
        }

        public DkmClrValue InstantiateDynamicViewProxy(DkmInspectionContext inspectionContext)
        {
            VilEvaluationResult proxy = m_helper.EvaluationServices.InstantiateDynamicViewProxy(inspectionContext, EvalResult);
            return proxy == null ? null : CreateDkmClrValue(m_helper, inspectionContext, proxy);
        }

        /// <summary>
        /// The debug engine's value for an interpreter result, carrying a SolvaVexClrValue.
        /// </summary>
        public static DkmClrValue CreateDkmClrValue(SolvaVexVilHelper helper, DkmInspectionContext inspectionContext, VilEvaluationResult evalResult)
        {
            // A location is given only when the result has one; otherwise the value is created
            // without an address.
            DkmDataAddress address = evalResult.HasAddress
                ? DkmDataAddress.Create(helper.RuntimeInstance, evalResult.Address, null)
                : null;
            // The runtime type is used when present and the declared type otherwise; the last
            // argument attaches the new data item that TryGetExistingInstance later finds.
            return DkmClrValue.Create(inspectionContext.InspectionSession, inspectionContext.Language,
                evalResult.RuntimeType ?? evalResult.DeclaredType, evalResult.Category, evalResult.AccessType,
                evalResult.StorageType, evalResult.TypeModifierFlags, evalResult.IsNull, evalResult.HostObject,
                evalResult.Frame, evalResult.EvalFlags, evalResult.ValueFlags, evalResult.NativeComPointer, address,
                evalResult.Alias, evalResult.ArrayDimensions, evalResult.ArrayLowerBounds,
                new SolvaVexClrValue(evalResult, helper));
        }

        /// <summary>
        /// The result belongs to this value: once the engine closes it, the result is disposed and
        /// must not be reached through EvalResult again.
        /// </summary>
        protected override void OnClose()
        {
            EvalResult.Dispose();
        }
    }
}
