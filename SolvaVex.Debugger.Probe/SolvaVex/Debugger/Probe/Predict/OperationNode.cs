/*
 * Defines a tree node holding an integer id and a mutable list of child nodes.
 */
using System.Collections.Generic;

namespace SolvaVex.Debugger.Probe.Predict
{
    public class OperationNode
    {
        public OperationNode(int id)
        {
            Id = id;
            Children = new List<OperationNode>();
        }

        public int Id { get; }
        public List<OperationNode> Children;
    }
}
