/*
 * Models a recorded execution as a tree of metadata nodes. A Method sits at the root, loops and
 * method bodies are containers, and Variable leaves carry the id of a captured value. A Loop's
 * Operations are read as LoopIteration entries, and its Operations.Count serves as the current
 * iteration number when values, branches and jumps are stamped. Two constructors do bookkeeping as
 * the tree is built: a Loop registers itself in the root's node map, and a Variable appends its
 * value to the enclosing loop's per-node record. Branch hits are gathered with AddBranch and
 * RemoveBranch, and EndLoop turns them into true/false counts. Subtypes are wired for protobuf-net
 * with ProtoInclude tags, and SkipConstructor means constructors do not run on deserialization.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace SolvaVex.Debugger.Probe.Predict.OperationsMetadata
{
    /// <summary>
    /// Keeps one loop's per-iteration data: node values, a tree of branch hits, and jump hits. All
    /// of them are keyed by the iteration number, which is taken from Operations.Count when each is
    /// recorded.
    /// </summary>
    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class Loop : OperationContainerMetadata
    {
        /// <summary>
        /// Registers the loop in the root's MapNodeIdToOperation, replacing any earlier entry with
        /// the same id. The root Method is passed as the parent.
        /// </summary>
        public Loop(int id, Method root) : base(id, root)
        {
            IsLoopFinish = false;
            NodeValuesForEachIteration = new Dictionary<int, IteratableExpression>();
            BranchesInfo = new Dictionary<int, BranchInfo>();
            root.MapNodeIdToOperation[id] = this;
            BranchesStack = new Stack<int>();
            JumpNodes = new Dictionary<int, List<int>>();
        }

        /// <summary>
        /// The key is a node id. Entries are created and extended only by
        /// Variable.UpdateValueForIteration.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<int, IteratableExpression> NodeValuesForEachIteration { get; private set; }

        [ProtoMember(2)]
        // key = branch id
        // value = BranchInfo
        public Dictionary<int, BranchInfo> BranchesInfo { get; set; }

        [ProtoMember(3, DataFormat = DataFormat.FixedSize)]
        public bool IsLoopFinish { get; set; }

        /// <summary>
        /// Not serialized. AddBranch pushes and RemoveBranch pops, so the calls must pair up or Pop
        /// throws on an empty stack.
        /// </summary>
        public Stack<int> BranchesStack { get; set; }

        // key = jmp/break/continue node ID
        // value = List of internal loop iterations of said jmp node idx
        public Dictionary<int, List<int>> JumpNodes { get; set; }

        /// <summary>
        /// Records that branch nodeId was entered during the current iteration. It links the branch
        /// under its parent branch and pushes it onto BranchesStack.
        /// </summary>
        public void AddBranch(int nodeId, int parentId)
        {
            // A parentId equal to the loop's own NodeId marks a top-level branch. Any other
            // parentId must already be in BranchesInfo, or the indexer throws
            // KeyNotFoundException.
            BranchInfo parentBranchInfo = parentId == NodeId ? null : BranchesInfo[parentId];

            BranchInfo branch;
            if (!BranchesInfo.TryGetValue(nodeId, out branch))
            {
                branch = new BranchInfo(nodeId, parentId, parentBranchInfo == null);
            }

            // For example, after the third LoopIteration has been appended, Count is 3 and
            // iteration 3 is marked true for this branch.
            var currentIteration = Operations.Count; //the current loop iteration

            branch.TrueIterations.Add(currentIteration);

            if (parentBranchInfo != null)
            {
                parentBranchInfo.Children[nodeId] = branch;
            }

            BranchesInfo[nodeId] = branch;
            BranchesStack.Push(nodeId);
        }

        public void RemoveBranch()
        {
            BranchesStack.Pop();
        }

        /// <summary>
        /// Computes FalseIterations for every branch reachable from a top-level branch, then
        /// flattens them into a new BranchesInfo. Branches that cannot be reached from a top branch
        /// are dropped.
        /// </summary>
        public void EndLoop()
        {
            var temp = new Dictionary<int, BranchInfo>();

            foreach (var branch in BranchesInfo.Where(branch => branch.Value.IsTop))
            {
                UpdateBranches(temp, branch.Value, Operations.Count);
            }

            // After this, Children is null. A second EndLoop, or a later AddBranch under an
            // existing parent, would throw NullReferenceException.
            BranchesInfo = temp;
            //release branch's children references
            foreach (var branch in BranchesInfo)
            {
                branch.Value.Children = null;
            }
        }

        /// <summary>
        /// A branch is false in every iteration where its parent was active but it was not. With 10
        /// loop iterations, a top branch true in 4 gets FalseIterations 6. A child of it that is
        /// true in 1 gets 4 - 1 = 3.
        /// </summary>
        private void UpdateBranches(Dictionary<int, BranchInfo> temp, BranchInfo branch, int parentTotalIterations)
        {
            branch.FalseIterations = parentTotalIterations - branch.TrueIterations.Count;
            temp[branch.Id] = branch;
            foreach (var child in branch.Children)
            {
                UpdateBranches(temp, child.Value, branch.TrueIterations.Count);
            }
        }

        /// <summary>
        /// Appends the current iteration number (Operations.Count) to the list for jump node id,
        /// creating the list on its first hit.
        /// </summary>
        public void AddJump(int id)
        {
            if (JumpNodes.TryGetValue(id, out var list))
            {
                list.Add(Operations.Count);
            }
            else
            {
                JumpNodes[id] = new List<int> {Operations.Count};
            }
        }

        public override string ToString()
        {
            return $"Loop ID: {NodeId}";
        }
    }

    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class LoopIteration : OperationContainerMetadata
    {
        /// <summary>
        /// Enforces that the parent is a Loop, because Variable and the extractor cast the parent
        /// of a LoopIteration to Loop.
        /// </summary>
        public LoopIteration(int id, OperationContainerMetadata parent) : base(id, parent)
        {
            if (!(parent is Loop)) throw new System.InvalidOperationException("Invariant failure - LoopIteration's parent must be Loop");
        }

        public override string ToString() => $"LoopIteration - {Parent}";
    }

    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class LoopState : OperationContainerMetadata
    {
        /// <summary>
        /// Uses node id -1, which Method.GetLoop drops from its path because it keeps only keys
        /// that are 0 or greater.
        /// </summary>
        public LoopState(OperationContainerMetadata parent) : base(-1, parent)
        {
        }

        public override string ToString() => $"LoopState";
    }

    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class Method: OperationContainerMetadata
    {
        public bool IsRoot => true;
        public Method(int id) : base(id, null)
        {
            MapNodeIdToOperation = new Dictionary<int, OperationMetadata>();
        }

        [ProtoMember(1)]
        public Dictionary<int, OperationMetadata> MapNodeIdToOperation { get; set; }

        /// <summary>
        /// Walks pathFromRoot, a list of (node id, iteration) pairs, down to the loop named by the
        /// last pair. Iterations are 1-based here. With [(5,2),(9,0)], container 5 is found among
        /// the root's operations; if it is a loop, its Operations[1] is entered; then loop 9 is
        /// returned from there.
        /// </summary>
        public Loop GetLoop(List<KeyValuePair<int, int>> pathFromRoot)
        {
            OperationContainerMetadata operationContainer = null;
            // Negative ids, such as LoopState's -1, take no part in the walk. An empty result
            // makes Last() throw.
            var idAndIterations = pathFromRoot.Where(node => node.Key >= 0).ToList();
            foreach (var idAndIteration in idAndIterations.Take(idAndIterations.Count - 1))
            {
                //find the next operation in the Operations (can be Loop or method body (if statement))
                var ops = (operationContainer?.Operations ?? this.Operations).OfType<OperationContainerMetadata>().ToList();
                // If no container has the requested id, the first container at this level is used
                // instead. If there are no containers at all, First() throws.
                operationContainer = ops.FirstOrDefault(op => op.NodeId == idAndIteration.Key)
                                     ?? ops.First(); //some branch is empty, so returns first

                if (operationContainer is Loop loop)
                {
                    // Enters the selected iteration. An iteration value of 0 would give index -1
                    // and throw.
                    operationContainer = (LoopIteration)loop.Operations[idAndIteration.Value - 1];
                }
            }
            var loopId = idAndIterations.Last().Key;
            // The final pair names the loop itself. Its iteration value is not used.
            return (Loop)(operationContainer?.Operations ?? Operations).First(op => op.NodeId == loopId);
        }

        public override string ToString()
        {
            return $"Root";
        }

    }
    /// <summary>
    /// A nested container. Variable and the extractor treat a MethodBody directly under a
    /// LoopIteration as part of that iteration.
    /// </summary>
    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    internal class MethodBody : OperationContainerMetadata
    {
        public MethodBody(int id, OperationContainerMetadata parent) : base(id, parent)
        {
        }
        public override string ToString() => $"MethodBody - {Parent}";
    }

    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    [ProtoInclude(11, typeof(Loop))]
    [ProtoInclude(12, typeof(LoopState))]
    [ProtoInclude(13, typeof(LoopIteration))]
    [ProtoInclude(14, typeof(Method))]
    [ProtoInclude(15, typeof(MethodBody))]
    public class OperationContainerMetadata : OperationMetadata
    {
        protected OperationContainerMetadata(int id, OperationContainerMetadata parent) : base(id, parent) { }

        [ProtoMember(1)]
        public List<OperationMetadata> Operations { get; set; } = new List<OperationMetadata>();

        /// <summary>
        /// Depth-first search. Each node is checked before its children, the first match wins, and
        /// null means no node in the subtree has that id.
        /// </summary>
        public OperationMetadata GetOperation(int id, List<OperationMetadata> operations = null)
        {
            operations = operations ?? Operations;
            foreach (var operation in operations)
            {
                if (operation.NodeId == id) return operation;
                if (operation is OperationContainerMetadata ocm)
                {
                    var innerOp = GetOperation(id, ocm.Operations);
                    if (innerOp != null)
                        return innerOp;
                }
            }
            return null;
        }
    }

    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    [ProtoInclude(9, typeof(OperationContainerMetadata))]
    [ProtoInclude(10, typeof(Variable))]
    public class OperationMetadata
    {
        protected OperationMetadata(int nodeId, OperationContainerMetadata parent)
        {
            NodeId = nodeId;
            Parent = parent;
        }
        [ProtoMember(1, DataFormat = DataFormat.FixedSize)]
        public int NodeId { get; set; }

        /// <summary>
        /// Carries no ProtoMember, so the parent link is not part of the serialized form.
        /// </summary>
        public OperationContainerMetadata Parent { get; set; }

        public override string ToString() => $"Operation ID: {NodeId}";
        

    }

    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class Variable : OperationMetadata, IHasValue
    {
        public Variable(int nodeId, int valueId, OperationContainerMetadata parent) : this(nodeId, valueId, parent, false) { }
        public Variable(int nodeId, int valueId, OperationContainerMetadata parent, bool representThrownException) : base(nodeId, parent)
        {
            ValueId = valueId;
            RepresentsThrownThrownException = representThrownException;

            UpdateValueForIteration(Parent);
        }
        /// <summary>
        /// Appends this value to the enclosing loop's per-node record, stamped with
        /// loop.Operations.Count. This is done only when the parent is a LoopIteration or
        /// LoopState, or a MethodBody directly under a LoopIteration. Any other parent records
        /// nothing.
        /// </summary>
        internal void UpdateValueForIteration(OperationContainerMetadata parent)
        {
            if (parent is LoopIteration || parent is LoopState)
            {
                var loop = ((Loop)parent.Parent);
                var iterable = loop.NodeValuesForEachIteration
                                   .TryGetValue(NodeId, out var _iterable) ? _iterable : new IteratableExpression();
                iterable.Values.Add(new ValueAndIteration(ValueId, loop.Operations.Count));
                // Maps the stamping iteration to how many values exist so far. A node recorded in
                // iterations 1 and 3 has two values and the map {1:1, 3:2}. A repeat within the
                // same iteration overwrites the entry with the newer count.
                iterable.MapFromParentIteration[loop.Operations.Count] = iterable.Values.Count;

                loop.NodeValuesForEachIteration[NodeId] = iterable;
                return;
            }

            //happens when the variable is nested in a loop - e.g. inner loop or if statement
            if (parent is MethodBody && parent.Parent is LoopIteration)
            {
                var loop = ((Loop)parent.Parent.Parent);
                var iterable = loop.NodeValuesForEachIteration
                    .TryGetValue(NodeId, out var _iterable) ? _iterable : new IteratableExpression();
                iterable.Values.Add(new ValueAndIteration(ValueId, loop.Operations.Count));
                iterable.MapFromParentIteration[loop.Operations.Count] = iterable.Values.Count;

                loop.NodeValuesForEachIteration[NodeId] = iterable;
            }
        }

        [ProtoMember(1, DataFormat = DataFormat.FixedSize)]
        public int ValueId { get; set; }

        [ProtoMember(2, DataFormat = DataFormat.FixedSize)]
        public bool RepresentsThrownThrownException { get; set; }
        
        public override string ToString() => $"Variable - Value: {ValueId}";
    }
}
