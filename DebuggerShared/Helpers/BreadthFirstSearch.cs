/*
 * Lazily walks a graph breadth-first from a root and yields each node it reaches, paired with its
 * depth in a BreadthFirstNode. The caller supplies the children function and limits on both depth
 * and node count. A visited set means each node, compared by T's default equality, is queued at
 * most once, so cycles end.
 */
using System;
using System.Collections.Generic;

namespace DebuggerShared.Helpers
{
    public static class BreadthFirstSearch
    {
        /// <summary>
        /// The root and the nodes below it, level by level, each once: a node at maxDepth isn't
        /// expanded, and the walk stops after maxNodes nodes.
        /// </summary>
        public static IEnumerable<BreadthFirstNode<T>> GetBreadthFirstEnumerable<T>(T root, int rootDepth, Func<T, IEnumerable<T>> getChildren, int maxDepth, int maxNodes)
        {
            // The root is marked visited up front, so a cycle leading back to it is not queued
            // again.
            var visited = new HashSet<T> { root };
            var queue = new Queue<BreadthFirstNode<T>>();
            queue.Enqueue(new BreadthFirstNode<T>(root, rootDepth));
            var count = 0;
            // maxNodes counts nodes yielded: with maxNodes 3 the root and the next two queued
            // nodes come out; with 0, nothing does.
            while (queue.Count > 0 && count < maxNodes)
            {
                var current = queue.Dequeue();
                count++;
                yield return current;
                // With rootDepth 0 and maxDepth 2, nodes at depth 2 are yielded, but their
                // children are never asked for.
                if (current.Depth >= maxDepth)
                {
                    continue;
                }
                // Children are fetched only when the consumer asks for the next element after this
                // node.
                foreach (var child in getChildren(current.Node))
                {
                    if (visited.Add(child))
                    {
                        queue.Enqueue(new BreadthFirstNode<T>(child, current.Depth + 1));
                    }
                }
            }
        }
    }

    public class BreadthFirstNode<T>
    {
        public BreadthFirstNode(T node, int depth)
        {
            Node = node;
            Depth = depth;
        }

        public T Node { get; }

        public int Depth { get; }
    }
}
