/*
 * Tags every node of a syntax tree with a fresh annotation that remembers the node it came from,
 * so that rewritten copies can still be traced back to the input tree. MapNodesToOriginalNodes
 * must run first: it fills AnnotationMapping, which every lookup here reads. It also clears that
 * mapping on each call, so annotations from an earlier call stop resolving.
 * UpdateOrCreateNodeInfoMappingToOriginalNodes turns annotated nodes into NodeInfo entries that
 * point at originals, and the Find methods go the other way, locating the rewritten node that
 * carries a given original's annotation. Lambdas also get a numbered lambda annotation from a
 * counter kept for the object's lifetime.
 */
using System.Collections.Generic;
using System.Linq;

using DebuggerShared.Helpers;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters
{
    public class MappingToOriginalNodes : ILambdaAnnotationGenerator
    {
        /// <summary>
        /// Keyed by annotation instance; each annotation made in MapNodesToOriginalNodes points to
        /// the node of the input tree it was attached to.
        /// </summary>
        public Dictionary<SyntaxAnnotation, SyntaxNode> AnnotationMapping { get; private set; } = new Dictionary<SyntaxAnnotation, SyntaxNode>();
        public SyntaxNode InitialParentAfterMapping { get; private set; }

        public const string MappingToOriginalNodeAnnotationKind = "MappingToOriginalNodeAnnotationKind";

        /// <summary>
        /// Map between the nodes we bring to the query- changed or not, and the original nodes
        /// </summary>
        public SyntaxNode MapNodesToOriginalNodes(SyntaxNode node)
        {
            AnnotationMapping.Clear();
            // ReplaceNodes builds one new tree. nodeOriginal is the node in the input tree, and
            // nodeNew is its copy whose children are already replaced, so the annotations added to
            // descendants survive in the result.
            var newInitialParent = node.ReplaceNodes(node.DescendantNodesAndSelf(), (nodeOriginal, nodeNew) =>
            {
                var newAnnotation = new SyntaxAnnotation(MappingToOriginalNodeAnnotationKind);
                AnnotationMapping[newAnnotation] = nodeOriginal;

                var syntaxNodeWithAnnotation = nodeNew.WithAdditionalAnnotations(newAnnotation);

                if (syntaxNodeWithAnnotation is LambdaExpressionSyntax)
                {
                    // A lambda carries both the mapping annotation and a separate numbered lambda
                    // annotation.
                    syntaxNodeWithAnnotation = syntaxNodeWithAnnotation.WithAdditionalAnnotations(this.GenerateLambdaAnnotation());
                }

                return syntaxNodeWithAnnotation;
            });
            this.InitialParentAfterMapping = newInitialParent;
            return newInitialParent;
        }

        /// <summary>
        /// If newNodeInfoMapping is given, its entries are re-pointed at originals. Otherwise an
        /// entry is created for each annotated node under parentNode, or only for each annotated
        /// lambda when isLambdaMapping is set. The result is merged after oldNodeInfoMapping.
        /// </summary>
        public Dictionary<SyntaxNode, NodeInfo> UpdateOrCreateNodeInfoMappingToOriginalNodes(SyntaxNode parentNode, Dictionary<SyntaxNode, NodeInfo> oldNodeInfoMapping, Dictionary<SyntaxNode, NodeInfo> newNodeInfoMapping, bool isLambdaMapping = false)
        {
            Dictionary<SyntaxNode, NodeInfo> mapping;
            if (newNodeInfoMapping != null)
            {
                mapping = UpdateMappingToOriginalNodes(newNodeInfoMapping);
            }
            else
            {
                mapping = CreateMappingToOriginalNodes(parentNode, isLambdaMapping);
            }

            return MergeDictionaries(oldNodeInfoMapping, mapping);
        }

        /// <summary>
        /// Builds a new dictionary, old entries first; Add throws if a key is in both.
        /// oldNodeInfoMapping may be null, newMapping may not.
        /// </summary>
        private Dictionary<SyntaxNode, NodeInfo> MergeDictionaries(Dictionary<SyntaxNode, NodeInfo> oldNodeInfoMapping, Dictionary<SyntaxNode, NodeInfo> newMapping)
        {
            var newNodeInfoMapping = new Dictionary<SyntaxNode, NodeInfo>();

            if (oldNodeInfoMapping != null)
            {
                foreach(var mappingPair in oldNodeInfoMapping)
                {
                    newNodeInfoMapping.Add(mappingPair.Key, mappingPair.Value);
                }
            }

            foreach (var mappingPair in newMapping)
            {
                newNodeInfoMapping.Add(mappingPair.Key, mappingPair.Value);
            }
            return newNodeInfoMapping;
        }

        private Dictionary<SyntaxNode, NodeInfo> CreateMappingToOriginalNodes(SyntaxNode parentNode, bool isLambdaMapping)
        {
            var nodeToOriginalNodeMap = new Dictionary<SyntaxNode, NodeInfo>();
            foreach (var node in parentNode.DescendantNodesAndSelf())
            {
                var isLambda = node is LambdaExpressionSyntax;
                if (!isLambdaMapping || isLambda)
                {
                    var original = FindOriginalNodeInMap(node);

                    // Nodes without a mapping annotation, such as nodes created after mapping, get
                    // no entry.
                    if (original != null)
                    {
                        nodeToOriginalNodeMap.Add(node, new NodeInfo(original));
                    }
                }
            }

            return nodeToOriginalNodeMap;
        }

        private Dictionary<SyntaxNode, NodeInfo> UpdateMappingToOriginalNodes(Dictionary<SyntaxNode, NodeInfo> nodeInfoMapping)
        {
            var nodeToOriginalNodeMap = new Dictionary<SyntaxNode, NodeInfo>();

            for (int i = 0; i < nodeInfoMapping.Count; i++)
            {
                var nodeMapping = nodeInfoMapping.ElementAt(i);
                var node = nodeMapping.Key;
                // Prefers the original of the node already stored in the NodeInfo and falls back
                // to the key's own annotation. One of them must resolve, since original.Span is
                // read below.
                var original = FindOriginalNodeInMap(nodeMapping.Value?.Node) ?? FindOriginalNodeInMap(node);

                // The copy keeps Keyword, MemberToEvaluate and ShowIt; only the node and span are
                // replaced with the original's.
                var nodeInfo = new NodeInfo(nodeMapping.Value);

                nodeInfo.ResetNode(original);
                nodeInfo.ResetSpan(original.Span);

                nodeToOriginalNodeMap.Add(node, nodeInfo);
            }

            return nodeToOriginalNodeMap;
        }

        private SyntaxNode FindOriginalNodeInMap(SyntaxNode newNode)
        {
            if (newNode == null)
            {
                return null;
            }

            // SingleOrDefault throws if the node holds more than one mapping annotation, as
            // happens when an already-annotated tree is mapped again.
            var myAnnotation = newNode.GetAnnotations(MappingToOriginalNodeAnnotationKind).SingleOrDefault();

            if(myAnnotation==null)
            {
                return null;
            }

            // The indexer throws if the annotation was made before the last
            // MapNodesToOriginalNodes cleared the mapping.
            return AnnotationMapping[myAnnotation];
        }

        /// <summary>
        /// Single requires exactly one node under parentNode whose annotation maps to
        /// innerOriginalNode; none or several throw InvalidOperationException.
        /// </summary>
        public SyntaxNode FindInnerNodeBySameOriginalNode(SyntaxNode innerOriginalNode, SyntaxNode parentNode)
        {
            return parentNode.DescendantNodesAndSelf().Single(n =>
            {
                var annotation = n.GetAnnotations(MappingToOriginalNodeAnnotationKind).SingleOrDefault();
                if (annotation == null)
                {
                    return false;
                }

                if (AnnotationMapping[annotation] == innerOriginalNode)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Returns null if node has no mapping annotation. Otherwise exactly one node under
        /// parentNode must carry that same annotation, or Single throws.
        /// </summary>
        public SyntaxNode FindSameAnnotationNodeInNewParent(SyntaxNode node, SyntaxNode parentNode)
        {
            var myAnnotation = node.GetAnnotations(MappingToOriginalNodeAnnotationKind).FirstOrDefault();

            if (myAnnotation == null)
            {
                return null;
            }

            return parentNode.DescendantNodesAndSelf().Single(n =>
            {
                var annotation = n.GetAnnotations(MappingToOriginalNodeAnnotationKind).SingleOrDefault();

                if (myAnnotation == annotation)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Replaces each expression with the node under parentNode that maps to it, keeping the
        /// value and the input order.
        /// </summary>
        internal IList<ExpressionWithValue> FindNewExpressionsByOriginals(IList<ExpressionWithValue> expressionValues, SyntaxNode parentNode)
        {
            var newExpressions = new List<ExpressionWithValue>();

            foreach(var mappingPair in expressionValues)
            {
                var originalNode = mappingPair.Expression;
                var newNode = FindInnerNodeBySameOriginalNode(originalNode, parentNode);
                newExpressions.Add(new ExpressionWithValue(newNode, mappingPair.Value));
            }

            return newExpressions;
        }

        internal IList<SyntaxNode> FindNewNodesByOriginals(IList<SyntaxNode> originalNodes, SyntaxNode newParentNode)
        {
            var newNodes = new List<SyntaxNode>();

            foreach (var originalNode in originalNodes)
            {
                var newNode = FindInnerNodeBySameOriginalNode(originalNode, newParentNode);
                newNodes.Add(newNode);
            }

            return newNodes;
        }

        public const string LambdaAnnontationKind = "LambdaAnnontation";

        /// <summary>
        /// Never reset, so numbers keep rising across calls; the first annotation's data is "1".
        /// </summary>
        private long _lambdaAnnotationCounter = 0;
        public SyntaxAnnotation GenerateLambdaAnnotation()
        {
            _lambdaAnnotationCounter++;
            return new SyntaxAnnotation(LambdaAnnontationKind, _lambdaAnnotationCounter.ToString());
        }
    }
}
