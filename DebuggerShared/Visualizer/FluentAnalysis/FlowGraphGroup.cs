/*
 * Keeps an ordered list of graph edges, each stored as a source node identifier, a target node
 * identifier and the edge between them, under an Id that is generated once per instance. Items are
 * appended one at a time through Add or copied in bulk from another group through AddRange, and
 * the group is read back by enumerating it.
 */
using Microsoft.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public class FlowGraphGroup : IEnumerable<FlowGraphItem>
    {
        /// <summary>
        /// Assigned a new Guid in the constructor, so two groups holding the same items still have
        /// different Ids.
        /// </summary>
        private readonly System.Guid _id;
        /// <summary>
        /// Items stay in the order they were added, and duplicates are kept.
        /// </summary>
        private List<FlowGraphItem> _flowGraphItems;

        public FlowGraphGroup()
        {
            _id = System.Guid.NewGuid();
            _flowGraphItems = new List<FlowGraphItem>();
        }


        /// <summary>
        /// Chains to the parameterless constructor so that the Id and the list exist before the
        /// items are copied in.
        /// </summary>
        public FlowGraphGroup(IEnumerable<FlowGraphItem> items) : this()
        {
            _flowGraphItems.AddRange(items);
        }

        public System.Guid Id => _id;


        public void Add()
        {
        }

        public IEnumerator<FlowGraphItem> GetEnumerator()
        {
            return _flowGraphItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(NodeIdentifier sourceNodeIdentifier, NodeIdentifier targetNodeIdentifier, FlowEdge flowEdgeInGroup)
        {
            // Packs the three values into a new FlowGraphItem and appends it, with no check for an
            // existing equal edge.
            _flowGraphItems.Add(new FlowGraphItem(sourceNodeIdentifier, targetNodeIdentifier, flowEdgeInGroup));
        }

        internal void AddRange(FlowGraphGroup group)
        {
            // Copies the other group's items by enumerating it; the other group's Id is not taken.
            _flowGraphItems.AddRange(group);
        }
    }


    /// <summary>
    /// Immutable record of one edge: its endpoints and the edge value are fixed at construction.
    /// </summary>
    public class FlowGraphItem
    {
        public FlowGraphItem(NodeIdentifier sourceNodeIdentifier, NodeIdentifier targetNodeIdentifier, FlowEdge edge)
        {
            SourceNodeIdentifier = sourceNodeIdentifier;
            TargetNodeIdentifier = targetNodeIdentifier;
            Edge = edge;
        }

        public NodeIdentifier SourceNodeIdentifier { get; }
        public NodeIdentifier TargetNodeIdentifier { get; }
        public FlowEdge Edge { get; }
    }
}
