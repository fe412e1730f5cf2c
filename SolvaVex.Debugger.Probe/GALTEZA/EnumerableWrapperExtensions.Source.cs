/*
 * The state of the graph being built, the entry of a traced query (WrapSource), the filter
 * entries that start the Where iterators, and the helpers that keep track of which wrapper and
 * lambda ran last, so a failure can be drawn from the right node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
    public static partial class EnumerableWrapperExtensions
    {
        /// <summary>
        /// The graph BuildGraph is filling; null outside BuildGraph.
        /// </summary>
        private static FlowGraph _flowGraphBeingBuilt;

        /// <summary>
        /// The lambda that ran last; null until an operator is audited.
        /// </summary>
        private static OperatorLambdaMetaData? _currentOperatorLambdaMetaData;

        /// <summary>
        /// The wrapper the last lambda got; null when the lambda has not had an item yet.
        /// </summary>
        private static IWrapper _lastSourceWrapper;

        /// <summary>
        /// Starts a traced query: every item of source becomes a wrapper with its own node.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapSource<TSource>(IEnumerable<TSource> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return new WrapSourceIterator<TSource>(-2) { sourceParameter = source, lambdaMetaDataParameter = lambdaMetaData };
        }

        /// <summary>
        /// The same over a non-generic source (an ArrayList): its items as objects.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<object>> WrapSource(System.Collections.IEnumerable source, OperatorLambdaMetaData lambdaMetaData)
        {
            return WrapSource(source.Cast<object>(), lambdaMetaData);
        }

        public static IEnumerable<IWrapperWithPart<TSource>> WrapWhere<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, bool> predicate, OperatorLambdaMetaData lambdaMetaData)
        {
            return new WhereIterator<TSource>(-2) { sourceParameter = source, predicateParameter = predicate, lambdaMetaDataParameter = lambdaMetaData };
        }

        public static IEnumerable<IWrapperWithPart<TSource>> WrapWhere<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, int, bool> predicate, OperatorLambdaMetaData lambdaMetaData)
        {
            return new IndexedWhereIterator<TSource>(-2) { sourceParameter = source, predicateParameter = predicate, lambdaMetaDataParameter = lambdaMetaData };
        }

        /// <summary>
        /// Gives every wrapper of the sequence a real node of this lambda.
        /// </summary>
        private static void AddNode<TSource>(IEnumerable<IWrapperWithPart<TSource>> wrappers, OperatorLambdaMetaData lambdaMetaData)
        {
            foreach (var wrapper in wrappers)
            {
                AddNode(wrapper, lambdaMetaData, true);
            }
        }

        /// <summary>
        /// Reads source so that a failure while enumerating it becomes an exception node of this
        /// lambda and ends the sequence.
        /// </summary>
        private static IEnumerable<TSource> ToSafeEnumerable<TSource>(this IEnumerable<TSource> source, OperatorLambdaMetaData lambdaMetaData)
        {
            return new SafeEnumerable<TSource>(source, lambdaMetaData);
        }

        /// <summary>
        /// A wrapper made inside an operator (e.g. a group) produced producedWrapper: the inner
        /// wrapper is told of it and becomes the source the next lambda's failure is drawn from.
        /// </summary>
        private static void AuditInternalWrapper(IWrapper internalWrapper, OperatorLambdaMetaData lambdaMetaData, IWrapper producedWrapper)
        {
            internalWrapper.AddDestination(producedWrapper);
            AuditLastSourceWrapper(new OperatorLambdaMetaData(lambdaMetaData, lambdaMetaData.LambdaIndex + 1), internalWrapper);
        }

        /// <summary>
        /// Draws the edge from a group's node to what the result selector made of it, tagged with
        /// the group's key, under the operator's next lambda.
        /// </summary>
        private static FlowEdge AddExportGroupingEdgeWithInternalWrappersAudit<TKey, TElement>(IWrapperWithPart<IGrouping<TKey, TElement>> groupingWrapper, IWrapper resultWrapper, OperatorLambdaMetaData lambdaMetaData)
        {
            var exportLambdaMetaData = new OperatorLambdaMetaData(lambdaMetaData, lambdaMetaData.LambdaIndex + 1);
            var edge = groupingWrapper.GetWrapperNode().AddRealTarget(resultWrapper, exportLambdaMetaData, groupingWrapper.Part.Key);
            AuditLastSourceWrapper(exportLambdaMetaData, resultWrapper);
            return edge;
        }
    }
}
