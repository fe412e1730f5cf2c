/*
 * Reads a recorded Method tree according to a chosen iteration per loop id. It can build the path
 * of containers, each loop's selected and total iteration counts, or the captured values. Every
 * traversal picks iteration n as index n - 1, treats 0 like 1, and falls back to the last
 * iteration when the choice is out of range. The remaining helpers find a loop through
 * Method.GetLoop and summarize its per-node values and branch data. They depend on EndLoop having
 * filled in FalseIterations.
 */
using SolvaVex.Debugger.Probe.Predict.OperationsMetadata;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SolvaVex.Debugger.Probe.Predict
{
    public class PredictValuesExtractor
    {
        public static OperationNode GetOperationPath(Method root, Dictionary<int, int> loopIteration)
        {
            var node = new OperationNode(root.NodeId);
            GetOperationPathRecursive(root, node, loopIteration);
            return node;
        }
        
        /// <summary>
        /// Only Loop and MethodBody containers add nodes; any other container is skipped. A loop
        /// without an entry in loopIteration is skipped entirely.
        /// </summary>
        private static void GetOperationPathRecursive(OperationContainerMetadata op, OperationNode node, Dictionary<int, int> loopIteration)
        {
            foreach (var operation in op.Operations.OfType<OperationContainerMetadata>())
            {
                if (operation is Loop)
                {
                    if (!loopIteration.TryGetValue(operation.NodeId, out var iteration)) continue;
                    var loopNode = new OperationNode(operation.NodeId);
                    node.Children.Add(loopNode);
                    // An unfinished loop still gets its node. The break then stops the scan of the
                    // remaining siblings at this level.
                    if (!(operation as Loop).IsLoopFinish) break;
                    if (operation.Operations.Count > 0)
                    {
                        // For example, with 4 iterations a selection of 2 enters Operations[1],
                        // and a selection of 7 goes to the else branch, which takes the last
                        // iteration.
                        var currOp = iteration == 0 ? 0 : (iteration - 1);
                        if (operation.Operations.Count > currOp)
                        {
                            GetOperationPathRecursive((LoopIteration)operation.Operations[currOp], loopNode, loopIteration);
                        }
                        else
                        {
                            GetOperationPathRecursive((LoopIteration) operation.Operations.Last(), loopNode, loopIteration);

                        }
                    }
                }
                else if (operation is MethodBody)
                {
                    var opNode = new OperationNode(operation.NodeId);
                    node.Children.Add(opNode);
                    GetOperationPathRecursive(operation, opNode, loopIteration);
                }
            }
        }

        /// <summary>
        /// Produces loopId → (selected iteration, iteration count, "?" if the loop was not
        /// finished, else null) for every loop reached along the selected or default iterations.
        /// </summary>
        public static Dictionary<int, Tuple<int, int, string>> InitialLoopsState(Method root, Dictionary<int, int> selectedIterationByLoop)
        {
            var loopsAndNumberOfIterations = new Dictionary<int, Tuple<int, int, string>>();
            InitialLoopsStateRecursive(root, selectedIterationByLoop, loopsAndNumberOfIterations);
            return loopsAndNumberOfIterations;
        }

        private static void InitialLoopsStateRecursive(OperationContainerMetadata operation,
            Dictionary<int, int> selectedIterationByLoop,
            Dictionary<int, Tuple<int, int, string>> loopsAndNumberOfIterations)
        {
            foreach (var op in operation.Operations.OfType<OperationContainerMetadata>())
            {
                if (op is Loop loop)
                {
                    LoopIteration currLoopIteration;
                    if (selectedIterationByLoop != null &&
                        selectedIterationByLoop.TryGetValue(op.NodeId, out var currIteration))
                    {
                        // The selected value is recorded as given. If it is past the end, the
                        // entry is rewritten below with the count.
                        loopsAndNumberOfIterations[op.NodeId] = Tuple.Create(currIteration, op.Operations.Count, loop.IsLoopFinish ? null : "?");
                        if (op.Operations.Count <= 0)
                            continue; //the loop is empty (has no iterations)
                        var currLoopIterationIndex = selectedIterationByLoop[op.NodeId];
                        var currOp = currLoopIterationIndex == 0 ? 0 : (currLoopIterationIndex - 1);
                        if (op.Operations.Count > currOp)
                        {
                            currLoopIteration = (LoopIteration)op.Operations[currOp];
                        }
                        else
                        {
                            loopsAndNumberOfIterations[op.NodeId] = Tuple.Create(op.Operations.Count, op.Operations.Count, loop.IsLoopFinish ? null : "?");
                            currLoopIteration = (LoopIteration)op.Operations.Last();
                        }
                    }
                    else
                    {
                        // With no selection, the last iteration is both the default choice and the
                        // one descended into. For 5 iterations the entry is (5, 5, ...).
                        loopsAndNumberOfIterations[op.NodeId] = Tuple.Create(op.Operations.Count, op.Operations.Count, loop.IsLoopFinish ? null : "?");
                        if (op.Operations.Count == 0)
                            continue; //the loop is empty (has no iterations)
                        // This entry is already recorded, but the loop is not descended into and
                        // later siblings in this container are not visited. A loop with an
                        // explicit selection is descended into even when unfinished.
                        if (!loop.IsLoopFinish)
                            break; //loop wasn't finished during instrument, stop process.
                        currLoopIteration = (LoopIteration)op.Operations.Last();
                    }
                    InitialLoopsStateRecursive(currLoopIteration, selectedIterationByLoop, loopsAndNumberOfIterations);
                }
                else
                {
                    InitialLoopsStateRecursive(op, selectedIterationByLoop, loopsAndNumberOfIterations);
                }
            }
        }

        /// <summary>
        /// Collects the values along the selected iterations into a PredictValues. Unlike
        /// InitialLoopsState, selectedIterationByLoop must not be null here, or TryGetValue throws.
        /// </summary>
        public static PredictValues GetPredictValues(OperationContainerMetadata root, Dictionary<int, int> selectedIterationByLoop)
        {
            var results = new PredictValues();
            MapIdToValue(root, selectedIterationByLoop, results);
            return results;
        }

        private static void MapIdToValue(OperationContainerMetadata root, Dictionary<int, int> selectedIterationByLoop, PredictValues values)
        {
            foreach (var operation in root.Operations)
            {
                MapIdToValueRecursive(operation, selectedIterationByLoop, values);
            }
        }

        private static void MapIdToValueRecursive(OperationMetadata operation, Dictionary<int, int> selectedIterationByLoop, PredictValues values)
        {
            if (!(operation is OperationContainerMetadata operationContainer))
            {
                if (operation is IHasValue variable)
                {
                    // Every IHasValue leaf is cast to Variable. Any other implementer would throw
                    // InvalidCastException.
                    values.Add(operation.NodeId, variable.ValueId, ((Variable)operation).RepresentsThrownThrownException);
                }
            }
            else
            {
                if (operationContainer is LoopIteration || operationContainer is MethodBody)
                {
                    MapIdToValue(operationContainer, selectedIterationByLoop, values);
                }
                else if (operationContainer is Loop && operationContainer.Operations.Count > 0)
                {
                    if (selectedIterationByLoop.TryGetValue(operationContainer.NodeId, out var currIterations))
                    {
                        var currOp = currIterations == 0 ? 0 : (currIterations - 1);
                        if (operationContainer.Operations.Count > currOp)
                        {
                            MapIdToValueRecursive(operationContainer.Operations[currOp], selectedIterationByLoop, values);
                        }
                        else
                        {
                            MapIdToValueRecursive(operationContainer.Operations.Last(), selectedIterationByLoop, values);
                        }
                    }
                    else
                    {
                        // A loop with no selected iteration contributes only its last iteration's
                        // values.
                        MapIdToValueRecursive(operationContainer.Operations.Last(), selectedIterationByLoop, values);
                    }
                }
            }
        }

        public static List<ValueAndIteration> GetAllValuesOfNodeInLoop(Method root, int nodeId, List<KeyValuePair<int, int>> pathFromRoot)
        {
            var loop = root.GetLoop(pathFromRoot);
            // Returns the loop's own list, not a copy. A node with no recorded values throws
            // KeyNotFoundException.
            return loop.NodeValuesForEachIteration[nodeId].Values;
        }

        /// <summary>
        /// Returns (true count, false count) for a branch in the loop found by pathFromRoot, or (0,
        /// 0) if the branch was never entered.
        /// </summary>
        public static Tuple<int, int> GetBranchTrueFalseCounts(Method root, int nodeId, List<KeyValuePair<int, int>> pathFromRoot)
        {
            var loop = root.GetLoop(pathFromRoot);
            if (loop.BranchesInfo.TryGetValue(nodeId, out var branchInfo))
            {
                return Tuple.Create(branchInfo.TrueIterations.Count, branchInfo.FalseIterations);
            }
            return Tuple.Create(0, 0);
        }

        public static ValuesAndBooleans GetBranchTrueFalseValues(Method root, int nodeId, List<KeyValuePair<int, int>> pathFromRoot)
        {
            var loop = root.GetLoop(pathFromRoot);
            var branchInfo = loop.BranchesInfo[nodeId];
            // Uses the values recorded under the loop's own node id, one entry per stamped
            // iteration.
            var allBranchValues = loop.NodeValuesForEachIteration[loop.NodeId].Values;
            List<ValueAndIteration> values;
            if (branchInfo.IsTop)
            {
                values = allBranchValues;
            }
            else
            {
                var parentBranchInfo = loop.BranchesInfo[branchInfo.ParentId];
                // A nested branch is judged only in iterations where its parent was true. Values
                // at iterations 1–4, with the parent true in {2,4} and the branch true in {4},
                // give values [2,4] and booleans [false, true].
                values = allBranchValues.Where(val => parentBranchInfo.TrueIterations.Contains(val.Iteration)).ToList();
            }
            return new ValuesAndBooleans(values.Select(val => branchInfo.TrueIterations.Contains(val.Iteration)), values);
        }

        /// <summary>
        /// Gives, per loop iteration, 0 if nodeId is not a direct child of that iteration, or
        /// otherwise a running 1-based count. A node found in iterations 2 and 4 of 4 gives [0, 1,
        /// 0, 2]. Nested containers are not searched.
        /// </summary>
        public static int[] MapLoopVariableIterationsToParentLoopIterations(Loop operationContainer, int nodeId)
        {
            var result = new int[operationContainer.Operations.Count];

            int innerIter = 1;
            for (int i = 0; i < result.Length; i++)
            {
                if (((LoopIteration)operationContainer.Operations[i]).Operations.FirstOrDefault(
                        op => op.NodeId == nodeId) != null)
                {
                    result[i] = innerIter++;
                }
            }

            return result;

        }

        /// <summary>
        /// Looks up key loopIteration - 1 in MapFromParentIteration and returns (value count at
        /// that key, total values). With the map {1:1, 3:2} and loopIteration 4, the result is (2,
        /// 2). A missing key throws KeyNotFoundException.
        /// </summary>
        public static Tuple<int, int> GetIteratableExpressionCounts(int id, Loop loop, int loopIteration)
        {
            var iterable = loop.NodeValuesForEachIteration[id];
            return Tuple.Create(iterable.MapFromParentIteration[loopIteration - 1], iterable.Values.Count);
        }

    }
}
