/*
 * Records an instrumented run into one shared InstrumentationContainerBuilder and answers queries
 * about that recording. Value hooks write into PredictValuesStore at the pre-incremented
 * CurrentPredictValuesStoreIndex. They then tell the builder which node produced the value and let
 * it resize the store. Structural hooks such as BeginLoop, LogEnterBranch and LogEnterMethod only
 * forward to the builder. Query methods hand ContainerBuilder.RootMethod to PredictValuesExtractor
 * or read stored slots by index. StartNewSubmission() has to run first, since it creates the
 * builder that nearly every other member reads.
 */
using SolvaVex.Debugger.Probe.Predict.OperationsMetadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolvaVex.Debugger.Probe.Predict
{
    // ReSharper disable once InconsistentNaming

    public static class Hook
    {
        /// <summary>
        /// Assigned only by the two-argument StartNewSubmission; nothing else in this class reads
        /// it.
        /// </summary>
        public static Submission Submission = null;

        /// <summary>
        /// Static and shared by every hook, so assigning a new builder makes all later hooks and
        /// queries work on a fresh, empty recording.
        /// </summary>
        public static InstrumentationContainerBuilder ContainerBuilder;

        public static void StartNewSubmission()
        {
            ContainerBuilder = new InstrumentationContainerBuilder();
            // The builder must already exist here because LogEnterRootMethod forwards to it.
            LogEnterRootMethod(-1);
        }

        public static Submission StartNewSubmission(string instrumentedCode, string testCode)
        {
            // Unlike the parameterless overload this keeps the current ContainerBuilder, so one
            // must already be set or LogEnterRootMethod throws a NullReferenceException.
            Submission = new Submission(instrumentedCode, testCode);
            LogEnterRootMethod(-1);
            return Submission;
        }

        public static Dictionary<int, Tuple<int, int, string>> InitialLoopsState(
            Dictionary<int, int> selectedIterationByLoop)
        {
            // Only this query calls InitRootMethod before reading RootMethod; the other queries
            // use RootMethod as they find it.
            ContainerBuilder.InitRootMethod();
            return PredictValuesExtractor.InitialLoopsState(ContainerBuilder.RootMethod, selectedIterationByLoop);
        }

        public static OperationNode GetOperationPath(Dictionary<int, int> loopIteration)
        {
            return PredictValuesExtractor.GetOperationPath(ContainerBuilder.RootMethod, loopIteration);
        }

        public static PredictValues GetValues(Dictionary<int, int> selectedIterationByLoop)
        {
            return PredictValuesExtractor.GetPredictValues(ContainerBuilder.RootMethod, selectedIterationByLoop);
        }

        public static object[] GetValuesForIndexes(int[] indexes)
        {
            // Output order follows the requested indexes: indexes {4, 7} gives {store[4],
            // store[7]}, and an empty array gives an empty result.
            var result = new object[indexes.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = ContainerBuilder.PredictValuesStore[indexes[i]];
            return result;
        }

        public static object[] GetValuesForIndexesOuterStorage(int[] indexes)
        {
            return null;
        }

        public static ValueAndIteration[] GetAllValuesOfNodeInLoop(int nodeId,
            List<KeyValuePair<int, int>> pathFromRoot)
        {
            return PredictValuesExtractor
                .GetAllValuesOfNodeInLoop(ContainerBuilder.RootMethod, nodeId, pathFromRoot)
                .ToArray();
        }

        public static Tuple<int, int> MapLoopVariableIterationsToParentLoopIterations(int nodeId, int loopId,
            int loopIteration)
        {
            // The cast throws InvalidCastException when loopId maps to an operation that is not a
            // Loop.
            Loop loop = (Loop)ContainerBuilder.RootMethod.MapNodeIdToOperation[loopId];
            return PredictValuesExtractor.GetIteratableExpressionCounts(nodeId, loop, loopIteration);
        }
        public static Tuple<int, int> GetBranchTrueFalseCounts(int nodeId, List<KeyValuePair<int, int>> pathFromRoot)
        {
            return PredictValuesExtractor.GetBranchTrueFalseCounts(ContainerBuilder.RootMethod,nodeId,pathFromRoot);
        }

        public static ValuesAndBooleans GetBranchTrueFalseValues(int nodeId, List<KeyValuePair<int, int>> pathFromRoot)
        {
            return PredictValuesExtractor.GetBranchTrueFalseValues(ContainerBuilder.RootMethod, nodeId, pathFromRoot);
        }

        public static ValueAndIteration[] GetValuesAndIterationFromDebugee(ValueAndIteration[] valuesAndIteration)
        {
            // Each element's Value is filled in place from the store slot named by its ValueId,
            // and the same array is returned.
            for (var i = 0; i < valuesAndIteration.Length; ++i)
            {
                valuesAndIteration[i].Value = GetValueForIndex(valuesAndIteration[i].ValueId);
            }

            return valuesAndIteration;
        }

        public static ValuesAndBooleans GetValuesAndBooleansFromDebugee(ValuesAndBooleans valuesAndBooleans)
        {
            // Only the Values entries are filled from the store; the rest of the object is
            // returned untouched.
            for (var i = 0; i < valuesAndBooleans.Values.Length; ++i)
            {
                valuesAndBooleans.Values[i].Value = GetValueForIndex(valuesAndBooleans.Values[i].ValueId);
            }

            return valuesAndBooleans;
        }
        public static object GetValueForIndex(int index)
        {
            return ContainerBuilder.PredictValuesStore[index];
        }

        public static void BeginLoop(int id)
        {
            ContainerBuilder.BeginLoop(id);
        }

        public static void BeginInsideLoop()
        {
            ContainerBuilder.BeginInsideLoop();
        }

        public static void EndInsideLoop()
        {
            ContainerBuilder.EndInsideLoop(false);
        }

        public static bool EndInsideDoWhileLoop()
        {
            EndInsideLoop();
            // Returning true means that joining this call to a condition with && leaves the
            // condition's result unchanged.
            return true;
        }

        public static void EndLoop()
        {
            ContainerBuilder.EndLoop(false);
        }

        public static int LogLoopValue(int nodeId, string loopKind, string value = null)
        {
            // Every accepted case writes exactly one new slot; the unlabelled cases derive it from
            // the slot written just before.
            switch (loopKind)
            {
                case "for" when value != null:
                    ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = ContainerBuilder.CloneWorkaround(value);
                    break;
                case "for":
                    // The ++ on the left runs before the right side is read, so
                    // CurrentPredictValuesStoreIndex - 1 is the slot written last: with the index
                    // at 9 and store[9] holding int 5, slot 10 receives 4.
                    ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = ContainerBuilder.CloneWorkaround(
                        GetValueMinusOne(ContainerBuilder.PredictValuesStore[ContainerBuilder.CurrentPredictValuesStoreIndex - 1]));
                    break;
                case "while":
                    // A while loop copies the previous slot's value unchanged into the new slot.
                    ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = ContainerBuilder.CloneWorkaround(
                        ContainerBuilder.PredictValuesStore[ContainerBuilder.CurrentPredictValuesStoreIndex - 1]);
                    break;
                // Any other loopKind throws before the index moves, so nothing is stored or
                // logged.
                default: throw new InvalidOperationException("Not recognized loop kind");
            }

            ContainerBuilder.LogVariableChange(nodeId);
            // The resize runs after the write, so the store must already have room for the slot
            // just written.
            ContainerBuilder.ResizeIfNecessary(ContainerBuilder.Factor, false);
            // nodeId is handed back so the call can stand where an int expression is expected.
            return nodeId;
        }

        /// <summary>
        /// Only these ten numeric types are handled; decimal, char or non-numeric values throw. C#
        /// promotes short, byte, ushort and sbyte arithmetic to int, so those come back boxed as
        /// int: byte 0 gives int -1, while uint 0 wraps to uint.MaxValue in an unchecked context.
        /// </summary>
        private static object GetValueMinusOne(object o)
        {
            if (o is int intValue) return intValue - 1;
            if (o is long longValue) return longValue - 1L;
            if (o is short shortValue) return shortValue - (short)1;
            if (o is byte byteValue) return byteValue - (byte)1;
            if (o is double doubleValue) return doubleValue - 1d;
            if (o is float floatValue) return floatValue - 1f;
            if (o is uint uintValue) return uintValue - 1u;
            if (o is ulong ulongValue) return ulongValue - 1ul;
            if (o is ushort ushortValue) return ushortValue - (ushort)1;
            if (o is sbyte sbyteValue) return sbyteValue - (sbyte)1;
            throw new InvalidOperationException("Undefined type");
        }

        public static void LogVoid(int nodeId)
        {
            // Records the node without storing a value, so the store index does not advance.
            ContainerBuilder.LogVoid(nodeId);
            ContainerBuilder.ResizeIfNecessary(ContainerBuilder.Factor, false);
        }

        public static T LogObject<T>(T value, int nodeId)
        {
            // The caller gets the original value back, not the CloneWorkaround result, so the
            // wrapped expression keeps its own value.
            ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = ContainerBuilder.CloneWorkaround(value);
            ContainerBuilder.LogVariableChange(nodeId);
            ContainerBuilder.ResizeIfNecessary(ContainerBuilder.Factor, false);
            return value;
        }

        public static object LogObject(object value, int nodeId)
        {
            ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = ContainerBuilder.CloneWorkaround(value);
            ContainerBuilder.LogVariableChange(nodeId);
            ContainerBuilder.ResizeIfNecessary(ContainerBuilder.Factor, false);
            return value;
        }

        public static T LogPostfix<T>(T expression, T newValue, int nodeId)
        {
            // Stores newValue but returns expression: with expression 3 and newValue 4, the slot
            // holds 4 and the caller gets 3.
            ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = ContainerBuilder.CloneWorkaround(newValue);
            ContainerBuilder.LogVariableChange(nodeId);
            ContainerBuilder.ResizeIfNecessary(ContainerBuilder.Factor, false);
            return expression;
        }

        public static T LogPrefix<T>(T expression, T newValue, int nodeId)
        {
            // The body matches LogPostfix; the two differ only in which values callers pass in.
            ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = ContainerBuilder.CloneWorkaround(newValue);
            ContainerBuilder.LogVariableChange(nodeId);
            ContainerBuilder.ResizeIfNecessary(ContainerBuilder.Factor, false);
            return expression;
        }

        public static void LogEnterMethod(int id)
        {
            ContainerBuilder.LogEnterMethod(id);
        }

        public static void LogEnterRootMethod(int id)
        {
            ContainerBuilder.LogEnterRootMethod(id);
        }

        public static void LogExitMethod()
        {
            ContainerBuilder.LogExitMethod(false);
        }

        public static void LogEnterBranch(int id, string type)
        {
            ContainerBuilder.LogEnterBranch(id, type);
        }

        public static void LogExitBranch()
        {
            ContainerBuilder.LogExitBranch(false);
        }

        public static void AddException(Exception e, int nodeId)
        {
            // The exception object is stored as is, without CloneWorkaround, and recorded through
            // LogException rather than LogVariableChange.
            ContainerBuilder.PredictValuesStore[++ContainerBuilder.CurrentPredictValuesStoreIndex] = e;
            ContainerBuilder.LogException(nodeId);
            ContainerBuilder.ResizeIfNecessary(ContainerBuilder.Factor, false);
        }

        public static void LogJump(string name, bool isCatchClause, int id)
        {
           ContainerBuilder.LogJump(name, isCatchClause, id);
        }

        public static string PrintOperationsTree()
        {
            StringBuilder sb = new StringBuilder();
            var operationsTree = ContainerBuilder.RootMethod;
            // Nesting is printed depth-first with no indentation. Each PrintTreeInternal result
            // already ends in a newline, so AppendLine adds blank lines between entries.
            sb.AppendLine("Root");
            foreach (var operation in operationsTree.Operations)
            {
                sb.AppendLine(PrintTreeInternal(operation));
            }
            return sb.ToString();
        }

        private static string PrintTreeInternal(OperationMetadata operation)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(operation.ToString());
            // Only container operations recurse; any other operation contributes just its ToString
            // line.
            if (operation is OperationContainerMetadata container)
            {
                foreach (var subOperation in container.Operations)
                {
                    sb.AppendLine(PrintTreeInternal(subOperation));
                }
            }
            return sb.ToString();
        }
    }
}
