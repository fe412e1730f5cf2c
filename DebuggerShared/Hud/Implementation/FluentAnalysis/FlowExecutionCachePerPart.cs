/*
 * Stores the debugger results already fetched for one flow graph, so each value is evaluated in
 * the debugged process only once. Three dictionaries are keyed by an operation-index and
 * lambda-index pair. Two are nested: the outer key is a build-graph invocation expression and the
 * inner key is a comma-separated index list. The setters are private, so callers can add to the
 * dictionaries but cannot replace them.
 */
using System.Collections.Generic;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    internal class FlowExecutionCachePerPart
    {
        /// <summary>
        /// Has no custom equality, so as a dictionary key it uses the default value-type equality
        /// over both int fields: (3, 1) and (3, 1) find the same entry, while (1, 3) does not.
        /// </summary>
        internal struct PayloadsByOperationAndLambdaIndexKey
        {
            public int OperationIndex;
            public int LambdaIndex;

            public PayloadsByOperationAndLambdaIndexKey(int operationIndex, int lambdaIndex)
            {
                OperationIndex = operationIndex;
                LambdaIndex = lambdaIndex;
            }
        }

        public Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue> PayloadsByOperationAndLambdaIndexCache
        {
            get;
            private set;
        } =
            new Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue>();

        public Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue> EdgePayloadsByOperationAndLambdaIndexOrderedBySourceCache
        {
            get; private set;
        } = new Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue>();

        public Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue> EdgePayloadsByOperationAndLambdaIndexOrderedByTargeteCache
        {
            get; private set;
        } = new Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue>();

        /// <summary>
        /// The outer key is the string from the selected part's build-graph injector; the inner key
        /// is an index list formatted like "2, 5, 7".
        /// </summary>
        public Dictionary<string, Dictionary<string, DebugValue>> EdgesValueResults { get; private set; } =
            new Dictionary<string, Dictionary<string, DebugValue>>();

        public Dictionary<string, Dictionary<string, DebugValue>> NodesDebugValueResults { get; private set; } =
          new Dictionary<string, Dictionary<string, DebugValue>>();
    }
}
