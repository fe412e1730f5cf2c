/*
 * Wraps an expression collection so COM failures do not escape to callers. Each member except
 * GetExpressionsRange goes through ExecuteSafely: the first COMException is logged, marks the
 * wrapper faulted and yields a default. After that, every guarded call returns its default without
 * touching the inner collection. The defaults are the error debug property, 0, an empty array and
 * false.
 */
using System;
using System.Runtime.InteropServices;
using DebuggerShared.Helpers;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    class FaultTolerantExpressionsCollection : IExpressionsCollection, IFetchExpressionsCollectionRange
    {
        readonly IExpressionsCollection _expressionsCollection;

        public FaultTolerantExpressionsCollection(IExpressionsCollection expressionsCollection)
        {
            _expressionsCollection = expressionsCollection;
        }

        public bool IsFaulted { get; private set; }

        public IVsDebugPropertyAbstraction GetExpressionByIndex(int index)
        {
            return ExecuteSafely(() => _expressionsCollection.GetExpressionByIndex(index), VsSdkDebugProperty.ErrorDebugProperty.Instance);
        }

        public int Count { get { return ExecuteSafely(() => _expressionsCollection.Count, 0); } }
        public string[] GetMemberNames()
        {
            return ExecuteSafely(_expressionsCollection.GetMemberNames, new string[0]);
        }

        public bool IsGeneratedViaTypeProxy()
        {
            return ExecuteSafely(_expressionsCollection.IsGeneratedViaTypeProxy, false);
        }

        private TResult ExecuteSafely<TResult>(Func<TResult> func, TResult defaultValue)
        {
            // Once faulted, the inner collection is never called again by guarded members.
            if (IsFaulted)
            {
                return defaultValue;
            }

            try
            {
                // Only COMException is caught; any other exception reaches the caller and leaves
                // IsFaulted unchanged.
                return func();
            }
            catch (COMException comEx)
            {
                IsFaulted = true;
                Logger.SolvaVex.Warn("An error occurred while evaluating a property", comEx);
                return defaultValue;
            }
        }

        public IVsDebugPropertyAbstraction[] GetExpressionsRange(int start, uint length)
        {
            // Not routed through ExecuteSafely; an inner collection that cannot fetch ranges
            // yields an empty array.
            var fetchRange = _expressionsCollection as IFetchExpressionsCollectionRange;
            return fetchRange == null ? new IVsDebugPropertyAbstraction[0] : fetchRange.GetExpressionsRange(start, length);
        }
    }
}
