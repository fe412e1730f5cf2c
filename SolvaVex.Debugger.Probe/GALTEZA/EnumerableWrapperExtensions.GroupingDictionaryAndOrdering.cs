/*
 * Builds wrapped grouping, lookup, dictionary and ordering results that mirror their LINQ
 * counterparts while recording item flow in the graph. LookupWrapper sorts items into groupings
 * and keeps one wrapper per grouping. Its Create method adds every item first and collects one
 * edge-adding action per item, then runs them all with true. As soon as a selector throws, it
 * instead runs the actions collected so far with false and throws HandledOperatorWrapperException.
 * The two GroupedEnumerable classes defer that work to enumeration, ToDictionary hands items to
 * WrappedDictionary, and the ordering methods adapt key selectors to read Part before handing off
 * to ordered-enumerable types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.Debugger.Probe;

namespace GALTEZA {
    public static partial class EnumerableWrapperExtensions {
        [DebuggerDisplay("Count: {Count}")]
        public partial class LookupWrapper<TKey, TElement> : IEnumerable<IWrapperWithPart<IGrouping<TKey, TElement>>> {
            #region private fields

            /// <summary>
            /// One wrapper per grouping, created when the grouping receives its first item in
            /// AddAndReturnLazyEdgeAdding. Every item with that key feeds the same wrapper, and the
            /// enumerators yield these wrappers; CreateForJoin adds nothing here.
            /// </summary>
            private readonly Dictionary<Grouping, IWrapperWithPart<IGrouping<TKey, TElement>>> _mapGroupingToWrapper =
                new Dictionary<Grouping, IWrapperWithPart<IGrouping<TKey, TElement>>>();
            /// <summary>
            /// When true, edges into a grouping are annotated with the selected element, and
            /// element-selector exception edges with the exception.
            /// </summary>
            private readonly bool _tranceElementSelector;
            private readonly IEqualityComparer<TKey> _comparer;
            private readonly OperatorLambdaMetaData _lambdaMetaData;
            private Grouping[] _groupings;
            /// <summary>
            /// Tail of the grouping ring: the enumerators start at its next and stop once they
            /// reach it again; null means there are no groupings, so enumeration yields nothing.
            /// </summary>
            private Grouping _lastGrouping;
            private int _count;

            #endregion

            /// <summary>
            /// A key with no grouping yields a shared empty sequence rather than null; GetGrouping
            /// is called with false here and with true where items are added.
            /// </summary>
            public IEnumerable<TElement> this[TKey key] {
                get {
                    Grouping grouping = GetGrouping(key, false);
                    if (grouping != null) {
                        return grouping;
                    }
                    return EmptyEnumerable<TElement>.Instance;
                }
            }

            #region ctors

            /// <summary>
            /// A null comparer falls back to EqualityComparer&lt;TKey&gt;.Default, so callers may
            /// pass null.
            /// </summary>
            private LookupWrapper(bool tranceElementSelector, IEqualityComparer<TKey> comparer,
                OperatorLambdaMetaData lambdaMetaData) {
                if (comparer == null) {
                    comparer = EqualityComparer<TKey>.Default;
                }
                _tranceElementSelector = tranceElementSelector;
                _comparer = comparer;
                _lambdaMetaData = lambdaMetaData;
                _groupings = new Grouping[7];
            }

            /// <summary>
            /// Phase one groups every item and collects its edge-adding action; phase two runs them
            /// all with true. If a selector throws, the actions collected so far, including the
            /// failing item's exception action, run with false, HandledOperatorWrapperException is
            /// thrown, and later items stay unread. For items a, b, c where b's key selector
            /// throws, a's edge is added as non-real, b's exception node is added, and c is never
            /// read.
            /// </summary>
            internal static LookupWrapper<TKey, TElement> Create<TSource>(IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector,
              Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer, bool tranceelementSelector, OperatorLambdaMetaData lambdaMetaData, OperatorLambdaMetaData? lambdaMetaDataInCaseOfException = null) {
                if (source == null) {
                    throw Error.ArgumentNull("source");
                }
                if (keySelector == null) {
                    throw Error.ArgumentNull("keySelector");
                }
                if (elementSelector == null) {
                    throw Error.ArgumentNull("elementSelector");
                }
                var lazyEdgeAddingActions = new List<Action<bool>>();
                LookupWrapper<TKey, TElement> lookup = new LookupWrapper<TKey, TElement>(tranceelementSelector, comparer, lambdaMetaData);
                foreach (IWrapperWithPart<TSource> item in source) {
                    AuditLastSourceWrapper(lambdaMetaData, item);
                    bool exceptionHadBeenThrown;
                    // The action is returned even when a selector threw; the out flag, not a null
                    // action, signals the failure.
                    var lazyAddEdgeAction = lookup.AddAndReturnLazyEdgeAdding(item, keySelector, elementSelector, lambdaMetaDataInCaseOfException, out exceptionHadBeenThrown);
                    lazyEdgeAddingActions.Add(lazyAddEdgeAction);
                    if (exceptionHadBeenThrown) {
                        foreach (var lazyAddEdgeAction2 in lazyEdgeAddingActions) {
                            lazyAddEdgeAction2(false);
                        }
                        throw new HandledOperatorWrapperException();
                    }
                }
                foreach (var lazyAddEdgeAction in lazyEdgeAddingActions) {
                    lazyAddEdgeAction(true);
                }
                return lookup;
            }

            /// <summary>
            /// Groups parts by key without adding graph edges or grouping wrappers. Items whose key
            /// is null are skipped entirely. For the rest, only the first key seen for each
            /// distinct part is stored in elemenTKeys, while every occurrence is still added to its
            /// key's grouping.
            /// </summary>
            internal static LookupWrapper<TKey, TElement> CreateForJoin(IEnumerable<IWrapperWithPart<TElement>> source, Func<TElement, TKey> keySelector,
              IEqualityComparer<TKey> comparer, OperatorLambdaMetaData lambdaMetaData, out Dictionary<TElement, TKey> elemenTKeys) {
                var lookup = new LookupWrapper<TKey, TElement>(false, comparer, lambdaMetaData);
                elemenTKeys = new Dictionary<TElement, TKey>();

                foreach (IWrapperWithPart<TElement> item in source) {
                    AuditLastSourceWrapper(lambdaMetaData, item);
                    TKey key = keySelector(item.Part);

                    if (key != null) {
                        if (!elemenTKeys.ContainsKey(item.Part)) {
                            elemenTKeys.Add(item.Part, key);
                        }
                        lookup.GetGrouping(key, true).Add(item.Part);
                    }
                }
                return lookup;
            }

            #endregion

            #region Count property

            public int Count {
                get { return _count; }
            }

            #endregion

            #region ApplyResultSelector method

            /// <summary>
            /// Lazy: nothing runs until enumeration, and each step handles one grouping in ring
            /// order, starting after _lastGrouping. For each grouping it calls trimmedFromEnd,
            /// applies the result selector to the key and elements, wraps the result, and links it
            /// from the grouping's wrapper. An empty lookup yields nothing.
            /// </summary>
            internal IEnumerable<IWrapperWithPart<TResult>> ApplyResultSelector<TResult>(Func<TKey, IEnumerable<TElement>, TResult> resultSelector) {
                Grouping g = _lastGrouping;
                if (g != null) {
                    do {
                        g = g.next;
                        g.trimmedFromEnd();
                        IWrapperWithPart<IGrouping<TKey, TElement>> wrapedGroup = _mapGroupingToWrapper[g];
                        TResult result = GetResultSelectorWithExceptionHandling(wrapedGroup, g, resultSelector, _lambdaMetaData);
                        var wrappedResult = new ConcreteWrapper<TResult>(result);
                        AuditInternalWrapper(wrapedGroup, _lambdaMetaData, wrappedResult);
                        AddExportGroupingEdgeWithInternalWrappersAudit(wrapedGroup, wrappedResult, _lambdaMetaData);
                        yield return wrappedResult;
                    } while (g != _lastGrouping);
                }
            }

            /// <summary>
            /// A throwing result selector gets an exception edge from the grouping's wrapper, and
            /// the exception is rethrown inside HandledOperatorWrapperException.
            /// </summary>
            private static TResult GetResultSelectorWithExceptionHandling<TResult>(IWrapperWithPart<IGrouping<TKey, TElement>> wrapedGroup, Grouping g,
              Func<TKey, IEnumerable<TElement>, TResult> resultSelector, OperatorLambdaMetaData lambdaMetaData) {
                try {
                    return resultSelector(g.key, g.elements);
                } catch (Exception exp) { //did not really happened because the grouping created lazily
                    AddExceptionEdge(wrapedGroup, lambdaMetaData, exp);
                    throw new HandledOperatorWrapperException(exp);
                }
            }

            #endregion

            #region GetEnumerator method

            /// <summary>
            /// Yields the stored wrapper for each grouping, in the same ring order
            /// ApplyResultSelector uses.
            /// </summary>
            public IEnumerator<IWrapperWithPart<IGrouping<TKey, TElement>>> GetEnumerator() {
                Grouping g = _lastGrouping;
                if (g != null) {
                    do {
                        g = g.next;
                        yield return _mapGroupingToWrapper[g];
                    } while (g != _lastGrouping);
                }
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            #endregion

            #region private Lookup methods

            /// <summary>
            /// lazy, returns the edge adding action.
            /// </summary>
            internal Action<bool> AddAndReturnLazyEdgeAdding<TSource>(IWrapperWithPart<TSource> source, Func<TSource, TKey> keySelector,
              Func<TSource, TElement> elementSelector, OperatorLambdaMetaData? secondExceptionLambdaMetaData, out bool exceptionHadBeenThrown) {
                // If the key selector throws, the returned action ignores its argument. It adds an
                // exception node linked from the item's node with the exception as label and, when
                // second metadata is given, a second exception node chained off the first.
                TKey key;
                exceptionHadBeenThrown = false;
                try {
                    key = keySelector(source.Part);
                } catch (Exception exp) {
                    exceptionHadBeenThrown = true;
                    return realDestinationNode => {
                        FlowNode exceptionNode = AddExceptionNode(CreateNewExceptionWrapper(exp), _lambdaMetaData);
                        FlowEdge newEdge = AddEdge(GetWrapperNode(source), exceptionNode, exp, true);
                        if (secondExceptionLambdaMetaData != null && newEdge != null) {
                            AddSecondExceptionNode<TSource>(secondExceptionLambdaMetaData.Value, exp, newEdge);
                        }
                    };
                }
                TElement element=default(TElement);
                try {
                    element = elementSelector(source.Part);
                } catch (Exception exp) {
                    // An element-selector failure differs by labelling the edge with the key
                    // already computed and, when element tracing is on, annotating it with the
                    // exception.
                    exceptionHadBeenThrown = true;
                    return realDestinationNode => {
                        FlowNode exceptionNode = AddExceptionNode(CreateNewExceptionWrapper(exp), _lambdaMetaData);
                        FlowEdge newEdge = AddEdge(GetWrapperNode(source), exceptionNode, key, true);
                        if (_tranceElementSelector && newEdge != null) {
                            newEdge.AddAnnotation(exp);
                        }
                        if (secondExceptionLambdaMetaData != null && newEdge != null) {
                            AddSecondExceptionNode<TSource>(secondExceptionLambdaMetaData.Value, exp, newEdge);
                        }
                    };

                }
                // The element is added now, so every grouping is filled before Create runs any
                // action.
                Grouping g = GetGrouping(key, true);
                g.Add(element);
                IWrapperWithPart<IGrouping<TKey, TElement>> groupingWrapper;
                if (!_mapGroupingToWrapper.TryGetValue(g, out groupingWrapper)) {
                    groupingWrapper = new ConcreteWrapper<IGrouping<TKey, TElement>>(g);
                    _mapGroupingToWrapper.Add(g, groupingWrapper);
                }
                // The success action links the item's node to the grouping wrapper's node,
                // labelled with the key; its argument decides whether node and edge count as real.
                return realDestinationNode => AddConnectionToTheGraph(source, groupingWrapper, key, element, realDestinationNode);
            }

            /// <summary>
            /// Adds another exception node under the second metadata and links the first exception
            /// node, the target of newEdge, to it with a null label.
            /// </summary>
            private static void AddSecondExceptionNode<TSource>(OperatorLambdaMetaData secondExceptionLambdaMetaData, Exception exp, FlowEdge newEdge) {
                var secondExceptionNode = AddExceptionNode(CreateNewExceptionWrapper(exp), secondExceptionLambdaMetaData);
                var secondExceptionOperatorBehavior = _flowGraphBeingBuilt.GetOperatorBehavior(secondExceptionLambdaMetaData.OperationIndex);
                AddEdge(newEdge.Target, secondExceptionNode, null, true);
            }

            /// <summary>
            /// All items of one grouping pass the same wrapper here, so they share whatever node
            /// AddOrGetNode returns for it; realDestinationNode is passed to both the node call and
            /// the edge call.
            /// </summary>
            private void AddConnectionToTheGraph<TSource>(IWrapperWithPart<TSource> source, IWrapper destinationWrapper, TKey key, TElement element, bool realDestinationNode) {
                FlowNode sourcenode = GetWrapperNode(source);
                FlowNode destinationNode = AddOrGetNode(destinationWrapper, _lambdaMetaData, realDestinationNode);
                FlowEdge newEdge = AddEdge(sourcenode, destinationNode, key, realDestinationNode);
                if (_tranceElementSelector) {
                    newEdge.AddAnnotation(element);
                }
            }

            #endregion
        }

        #region anonymous class for WrapGroupBy extension method

        /// <summary>
        /// Stores the arguments only. Each GetEnumerator call builds a new LookupWrapper, running
        /// the selectors and recording edges again, so enumerating twice records the flow twice. A
        /// null comparer is allowed and becomes the default one.
        /// </summary>
        internal class GroupedEnumerable<TSource, TKey, TElement> : IEnumerable<IWrapperWithPart<IGrouping<TKey, TElement>>> {
            private readonly IEnumerable<IWrapperWithPart<TSource>> source;
            private readonly Func<TSource, TKey> keySelector;
            private readonly Func<TSource, TElement> elementSelector;
            private readonly IEqualityComparer<TKey> comparer;
            private readonly bool _traceElementSelector;
            private readonly OperatorLambdaMetaData _lambdaMetaData;

            #region ctor

            public GroupedEnumerable(IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector,
              IEqualityComparer<TKey> comparer, bool traceElementSelector, OperatorLambdaMetaData lambdaMetaData) {
                if (source == null) {
                    throw Error.ArgumentNull("source");
                }
                if (keySelector == null) {
                    throw Error.ArgumentNull("keySelector");
                }
                if (elementSelector == null) {
                    throw Error.ArgumentNull("elementSelector");
                }
                this.source = source;
                this.keySelector = keySelector;
                this.elementSelector = elementSelector;
                this.comparer = comparer;
                _traceElementSelector = traceElementSelector;
                _lambdaMetaData = lambdaMetaData;
            }

            #endregion

            #region GetEnumerator method

            public IEnumerator<IWrapperWithPart<IGrouping<TKey, TElement>>> GetEnumerator() {
                return LookupWrapper<TKey, TElement>.Create(source, keySelector, elementSelector, comparer, _traceElementSelector, _lambdaMetaData).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// this one is tricky because we create the first FlowEdge of the groups, and then every group is created the second edge, and enumerator should trace the key up until the group is done, then trace the edge to nowhere, and then after another group step, it traces from the edge the edge from the key again. Tricky enumerator. also need to manage the issues there is no edge to the group at all.
        /// </summary>
        internal class GroupedEnumerable<TSource, TKey, TElement, TResult> : IEnumerable<IWrapperWithPart<TResult>> {
            private readonly IEnumerable<IWrapperWithPart<TSource>> _source;
            private readonly Func<TSource, TKey> _keySelector;
            private readonly Func<TSource, TElement> _elementSelector;
            private readonly IEqualityComparer<TKey> _comparer;
            private readonly bool _traceElementSelector;
            private readonly OperatorLambdaMetaData _lambdaMetaData;
            private readonly Func<TKey, IEnumerable<TElement>, TResult> _resultSelector;

            public GroupedEnumerable(IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector,
              Func<TKey, IEnumerable<TElement>, TResult> resultSelector, IEqualityComparer<TKey> comparer, bool traceElementSelector, OperatorLambdaMetaData lambdaMetaData) {
                if (source == null) {
                    throw Error.ArgumentNull("source");
                }
                if (keySelector == null) {
                    throw Error.ArgumentNull("keySelector");
                }
                if (elementSelector == null) {
                    throw Error.ArgumentNull("elementSelector");
                }
                if (resultSelector == null) {
                    throw Error.ArgumentNull("resultSelector");
                }
                _source = source;
                _keySelector = keySelector;
                _elementSelector = elementSelector;
                _resultSelector = resultSelector;
                _comparer = comparer;
                _traceElementSelector = traceElementSelector;
                _lambdaMetaData = lambdaMetaData;
            }

            public IEnumerator<IWrapperWithPart<TResult>> GetEnumerator() {
                // The extra metadata is passed as the second exception metadata, so a selector
                // exception also gets a second exception node under it; results then come lazily
                // from ApplyResultSelector.
                var lambdaMetaDataForInternalGroupingCreation = new OperatorLambdaMetaData(_lambdaMetaData, 1);
                return LookupWrapper<TKey, TElement>.Create(_source, _keySelector, _elementSelector, _comparer, _traceElementSelector, _lambdaMetaData, lambdaMetaDataForInternalGroupingCreation).ApplyResultSelector(_resultSelector).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }

        #endregion

        private static int _nodeIndex=0;
        private static int _edgeIndex=0;
        private static int _counterToCleanFlowGraph = 1;
        private static readonly Dictionary<Guid, FlowGraph> _existingFlowGraphs = new Dictionary<Guid, FlowGraph>();
        /// <summary>
        /// Projects every item once up front, computes the result by calling originalOperation on
        /// the parts with the selector, and links each item to the single result wrapper with its
        /// projection as the edge label. originalOperation is handed the selector as well, so it
        /// may call it again. With Enumerable.Sum and x =&gt; x * 10 over parts 2 and 5, the edges
        /// are labelled 20 and 50 and the result is 70.
        /// </summary>
        private static IEnumerable<IWrapperWithPart<TResult>> WrapProjectedConsumedWithOneResult<TSource, TPoject, TResult>(IEnumerable<IWrapperWithPart<TSource>> source, Func<IEnumerable<TSource>, Func<TSource, TPoject>, TResult> originalOperation, Func<TSource, TPoject> selector, OperatorLambdaMetaData lambdaMetaData, ExtensionRepresentationType extensionRepresentationType, Func<IEnumerable<IWrapperWithPart<TSource>>> sourceFinders = null) {
            var operatorBehavior = AuditOperationRepresentation(lambdaMetaData, extensionRepresentationType, 1, OperationConnectionType.ManyToOne);
            operatorBehavior.PreferDisplayConsumedItems = true;
            var projectedWrappers = source.Select(w => new { SourceWrapper = w, Projection = selector(w.Part) }).ToArray();
      var resultWrapper = new ConcreteWrapper<TResult>(originalOperation(projectedWrappers.Select(w => w.SourceWrapper.Part), selector), projectedWrappers.Select(w=>w.SourceWrapper));
            foreach (var projectedWrapper in projectedWrappers) {
                AddRealTarget(GetWrapperNode(projectedWrapper.SourceWrapper), resultWrapper, lambdaMetaData, projectedWrapper.Projection);
            }
            return new[] { resultWrapper };
        }

        #region ToDictionary extension method
      /// <summary>
      /// Key-only overloads pass IdentityFunction as the element selector and turn element tracing
      /// off, while overloads taking an element selector turn it on. All four turn selector tracing
      /// on and pass null when no comparer is given.
      /// </summary>
      public static WrappedDictionary<TKey, TSource> WrapToDictionary<TSource, TKey>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, OperatorLambdaMetaData lambdaMetaData) {
            return WrapToDictionaryInternalImplementation(source, keySelector, IdentityFunction<TSource>.Instance, null, true, false, lambdaMetaData);
        }

      public static WrappedDictionary<TKey, TSource> WrapToDictionary<TSource, TKey>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer, OperatorLambdaMetaData lambdaMetaData) {
            return WrapToDictionaryInternalImplementation(source, keySelector, IdentityFunction<TSource>.Instance, comparer, true, false, lambdaMetaData);
        }

      public static WrappedDictionary<TKey, TElement> WrapToDictionary<TSource, TKey, TElement>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, OperatorLambdaMetaData lambdaMetaData) {
            return WrapToDictionaryInternalImplementation(source, keySelector, elementSelector, null, true, true, lambdaMetaData);

        }

      public static WrappedDictionary<TKey, TElement> WrapToDictionary<TSource, TKey, TElement>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer, OperatorLambdaMetaData lambdaMetaData) {
            return WrapToDictionaryInternalImplementation(source, keySelector, elementSelector, comparer, true, true, lambdaMetaData);

        }

        /// <summary>
        /// Two exception slots are registered when the element selector is traced, one otherwise.
        /// The operator is registered before the argument checks, so it exists in the graph even if
        /// a check throws. Items are added in source order through WrappedDictionary.Add, which
        /// receives both selectors.
        /// </summary>
        private static WrappedDictionary<TKey, TElement> WrapToDictionaryInternalImplementation<TSource, TKey, TElement>(IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector,
                Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer, bool traceSelector, bool traceElementSelector, OperatorLambdaMetaData lambdaMetaData) {
            var numberOfExceptions = traceElementSelector ? 2 : 1;
            _flowGraphBeingBuilt.AddOperatorRepresentation(lambdaMetaData.OperationIndex, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, numberOfExceptions).OperationConnection = OperationConnectionType.OneToOne;
            if (source == null) {
                throw Error.ArgumentNull("source");
            }
            if (keySelector == null) {
                throw Error.ArgumentNull("keySelector");
            }
            if (elementSelector == null) {
                throw Error.ArgumentNull("elementSelector");
            }
            var dictionary = new WrappedDictionary<TKey, TElement>(comparer, traceSelector, traceElementSelector, lambdaMetaData);
            foreach (var wrapper in source) {
                dictionary.Add(wrapper, keySelector, elementSelector);
            }
            return dictionary;
        }
        #endregion

        #region OrderBy extension method

      /// <summary>
      /// Adapts the key selector to read each wrapper's Part, so the sort compares keys of the
      /// underlying values but moves the wrappers themselves. The flag passed to OrderedEnumerable
      /// is false here and true in the Descending overloads, and the comparer is null in the
      /// overloads that take none.
      /// </summary>
      public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapOrderBy<TSource, TKey>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, OperatorLambdaMetaData lambdaMetaData) {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
        return new OrderedEnumerable<TSource, TKey>(source, origKeySelector, null, false, lambdaMetaData);
        }

        public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapOrderBy<TSource, TKey>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, IComparer<TKey> comparer, OperatorLambdaMetaData lambdaMetaData) {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
            return new OrderedEnumerable<TSource, TKey>(source, origKeySelector, comparer, false, lambdaMetaData);
        }

      public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapOrderByDescending<TSource, TKey>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, OperatorLambdaMetaData lambdaMetaData) {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
            return new OrderedEnumerable<TSource, TKey>(source, origKeySelector, null, true, lambdaMetaData);
        }

        public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapOrderByDescending<TSource, TKey>(this IEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, IComparer<TKey> comparer, OperatorLambdaMetaData lambdaMetaData) {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
            return new OrderedEnumerable<TSource, TKey>(source, origKeySelector, comparer, true, lambdaMetaData);
        }

        #endregion

        #region ThenBy extension method

        /// <summary>
        /// The null check comes before the operator is registered. The cast requires the source to
        /// implement IWrapperOrderedEnumerable, so any other IOrderedEnumerable fails with
        /// InvalidCastException. The adapted key selector, comparer and descending flag go to that
        /// source's CreateOrderedEnumerable.
        /// </summary>
        public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapThenBy<TSource, TKey>(this IOrderedEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, OperatorLambdaMetaData lambdaMetaData) {
            if (source == null) {
                throw Error.ArgumentNull("source");
            }
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
            return ((IWrapperOrderedEnumerable<IWrapperWithPart<TSource>>) source).CreateOrderedEnumerable(origKeySelector, null, false, lambdaMetaData);
        }

        public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapThenBy<TSource, TKey>(this IOrderedEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, IComparer<TKey> comparer, OperatorLambdaMetaData lambdaMetaData) {
            if (source == null) {
                throw Error.ArgumentNull("source");
            }
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
            return ((IWrapperOrderedEnumerable<IWrapperWithPart<TSource>>) source).CreateOrderedEnumerable(origKeySelector, comparer, false, lambdaMetaData);
        }

        public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapThenByDescending<TSource, TKey>(this IOrderedEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, OperatorLambdaMetaData lambdaMetaData) {
            if (source == null) {
                throw Error.ArgumentNull("source");
            }
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
            return ((IWrapperOrderedEnumerable<IWrapperWithPart<TSource>>) source).CreateOrderedEnumerable(origKeySelector, null, true, lambdaMetaData);
        }

        public static IOrderedEnumerable<IWrapperWithPart<TSource>> WrapThenByDescending<TSource, TKey>(this IOrderedEnumerable<IWrapperWithPart<TSource>> source, Func<TSource, TKey> keySelector, IComparer<TKey> comparer, OperatorLambdaMetaData lambdaMetaData) {
            if (source == null) {
                throw Error.ArgumentNull("source");
            }
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedProducedWithOrder, 1, OperationConnectionType.OneToOne);

            Func<IWrapperWithPart<TSource>, TKey> origKeySelector = (wrapper) => keySelector(wrapper.Part);
            return ((IWrapperOrderedEnumerable<IWrapperWithPart<TSource>>) source).CreateOrderedEnumerable(origKeySelector, comparer, true, lambdaMetaData);
        }
        #endregion
    }
}
