/*
 * Reimplements LINQ's element and quantifier operators over sequences of wrappers, so the result
 * matches the plain operator while each consumed item's path is drawn into the flow graph. Every
 * method first registers the operator's representation with AuditOperationRepresentation and
 * usually records the lambda metadata, then walks the source, reporting items read through
 * AuditLastSourceWrapper. The item that becomes the result is wrapped and linked from its previous
 * node with AddRealTarget, and items read but discarded get AddFakeTarget edges. A default result
 * with no source item gets a standalone node, and results return as one-element arrays so later
 * wrapped operators keep consuming a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
    public static partial class EnumerableWrapperExtensions
    {
        #region First

        /// <summary>
        /// Without a predicate only the first item is read; its new wrapper becomes the result, and
        /// the edge from its previous node is labelled with that wrapper's Payload. There is no
        /// null check here, so a null source fails inside Enumerable.First with
        /// ArgumentNullException.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapFirst<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            // Enumerable.First throws InvalidOperationException for an empty source, before any
            // node or edge for this operator is added.
            var wrapperToWrap = source.First();
            var prevFlowNode = GetWrapperNode(wrapperToWrap);
            var w = Wrap(wrapperToWrap);

            AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, w.Payload);

            return new[] { w };
        }

        /// <summary>
        /// Stops at the first item whose Part satisfies the predicate: every earlier item gets a
        /// fake edge labelled false, the match gets the real edge labelled true, and later items
        /// are never enumerated. For parts 1, 4, 6 and an even test, 1 is fake, 4 is returned and 6
        /// is not read. With no match every item has a fake edge and InvalidOperationException is
        /// thrown.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapFirst<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, 
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            // The null check comes after the audits, so the operator is registered even when
            // source is null.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Func<IWrapperWithPart<TSource>, bool> wrappedPredicate = w => predicate(w.Part);
            foreach (var w in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);

                var wrappedW = Wrap(w);
                // The node is looked up from the incoming wrapper, not the new one, so the edge
                // starts at the node the previous operator produced.
                var prevFlowNode = GetWrapperNode(w);
                if (wrappedPredicate(wrappedW))
                {
                    AddRealTarget(prevFlowNode, wrappedW, operatorLambdaMetaData, true);

                    return new[] { wrappedW };
                }

                AddFakeTarget(prevFlowNode, wrappedW, operatorLambdaMetaData, false);
            }

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            throw new InvalidOperationException();
        }
        #endregion

        #region FirstOrDefault

        /// <summary>
        /// An empty source yields default(TSource) in a new wrapper that gets its own node through
        /// AddNode with no incoming edge, since no item was consumed.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapFirstOrDefault<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            if (source == null)
            {
                throw Error.ArgumentNull("source");
            }
            using (IEnumerator<IWrapperWithPart<TSource>> e = source.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    var wrapperToWrap = e.Current;

                    var flowNode = GetWrapperNode(wrapperToWrap);
                    var w = Wrap(wrapperToWrap);
                    AddRealTarget(flowNode, w, operatorLambdaMetaData, w.Payload);
                    return new[] { w };
                }
            }

            var defaultWrapper = Wrap(default(TSource));

            AddNode(defaultWrapper, operatorLambdaMetaData, true);

            return new[] { defaultWrapper };
        }

        /// <summary>
        /// Same walk as the predicate form of WrapFirst, except that running out of items falls
        /// back to a default wrapper node instead of throwing; every item read has a fake edge in
        /// that case.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapFirstOrDefault<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;
            AuditLastLambdaMetaData(operatorLambdaMetaData);

            Func<IWrapperWithPart<TSource>, bool> wrappedPredicate = w => predicate(w.Part);
            foreach (var w in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);

                var wrappedW = Wrap(w);
                var flowNode = GetWrapperNode(w);
                if (wrappedPredicate(wrappedW))
                {
                    AddRealTarget(flowNode, wrappedW, operatorLambdaMetaData, true);
                    return new[] { wrappedW };
                }

                AddFakeTarget(flowNode, wrappedW, operatorLambdaMetaData, false);
            }

            var defaultWrapper = Wrap(default(TSource));

            AddNode(defaultWrapper, operatorLambdaMetaData, true);

            return new[] { defaultWrapper };
        }
        #endregion

        #region Last

        /// <summary>
        /// Enumerable.Last reads the whole source, but only the last item gets an edge; an empty
        /// source throws InvalidOperationException before any edge is added.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapLast<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            var wrapperToWrap = source.Last();
            var prevFlowNode = GetWrapperNode(wrapperToWrap);
            var w = Wrap(wrapperToWrap);

            AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, w.Payload);

            return new[] { w };
        }

        /// <summary>
        /// Runs the predicate over every item before touching the graph, because the last match is
        /// only known at the end. The second pass gives the last match the real edge labelled true
        /// and every other item, matching or not, a fake edge labelled false. For parts 2, 3, 4
        /// with an even test, 2 and 3 are fake and 4 is returned.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapLast<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Func<IWrapperWithPart<TSource>, bool> wrappedPredicate = w => predicate(w.Part);
            // ToArray forces the predicate to run on all items now, so a predicate that throws
            // midway leaves no edges for this operator.
            var tupled = source.Select(w =>
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);
                return new {Source = w, Lambda = wrappedPredicate(w)};
            }).ToArray();

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            // Enumerable.Last with a predicate throws InvalidOperationException when no item
            // matched, so an unmatched source ends here before any edge is added.
            var last = tupled.Last(i => i.Lambda);

            if (last == null)
            {
                throw new ArgumentNullException("source");
            }

            var falseWrappers = new List<IWrapperWithPart<TSource>>();
            foreach (var item in tupled)
            {
                var w = Wrap(item.Source);
                var prevFlowNode = GetWrapperNode(item.Source);
                // Matching is by wrapper reference, so if the same wrapper instance occurs more
                // than once, each occurrence is added to the result and gets a real edge.
                if (last.Source == item.Source)
                {
                    falseWrappers.Add(w);
                    AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, true);
                }
                else
                {
                    AddFakeTarget(prevFlowNode, w, operatorLambdaMetaData, false);
                }
            }
            return falseWrappers;
        }
        #endregion

        #region LastOrDefault

        /// <summary>
        /// Walks the enumerator to the end keeping only the latest item, so earlier items are read
        /// but get no edges; only the last one is linked, with its Payload as the label. An empty
        /// source falls back to a default wrapper node.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapLastOrDefault<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            if (source == null)
            {
                throw Error.ArgumentNull("source");
            }
            using (IEnumerator<IWrapperWithPart<TSource>> e = source.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    IWrapperWithPart<TSource> wrapperToWrap;
                    do
                    {
                        wrapperToWrap = e.Current;
                    }
                    while (e.MoveNext());
                    var prevFlowNode = GetWrapperNode(wrapperToWrap);
                    var w = Wrap(wrapperToWrap);
                    AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, w.Payload);
                    return new[] { w };
                }
            }

            var defaultWrapper = Wrap(default(TSource));

            AddNode(defaultWrapper, operatorLambdaMetaData, true);

            return new[] { defaultWrapper };
        }

        /// <summary>
        /// Two passes as in the predicate form of WrapLast. When nothing matches, last is null, so
        /// no non-null wrapper equals it: every item gets a fake edge, the result list stays empty,
        /// and a default wrapper node is returned instead.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapLastOrDefault<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;
            AuditLastLambdaMetaData(operatorLambdaMetaData);
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Func<IWrapperWithPart<TSource>, bool> wrappedPredicate = w => predicate(w.Part);
            var tupled = source.Select(w =>
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);
                return new {Source = w, Lambda = wrappedPredicate(w)};
            }).ToArray();

            
            var last = tupled.LastOrDefault(i=>i.Lambda);

            var falseWrappers = new List<IWrapperWithPart<TSource>>();
            foreach (var item in tupled)
            {
                var w = Wrap(item.Source);
                var prevFlowNode = GetWrapperNode(item.Source);
                if (last?.Source == item.Source)
                {
                    falseWrappers.Add(w);
                    AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, true);
                }
                else
                {
                    AddFakeTarget(prevFlowNode, w, operatorLambdaMetaData, false);
                }
            }

            if (falseWrappers.Any())
            {
                return falseWrappers;
            }

            var defaultWrapper = Wrap(default(TSource));

            AddNode(defaultWrapper, operatorLambdaMetaData, true);

            return new[] { defaultWrapper };
        }
        #endregion

        #region Single

        /// <summary>
        /// Reads at most two items. None throws NoElements; a second one is reported through
        /// AuditLastSourceWrapper before MoreThanOneElement is thrown, so the extra item is the
        /// last one recorded. Neither failure adds an edge, and a lone item gets a real edge
        /// labelled true.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapSingle<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            if (source == null)
            {
                throw Error.ArgumentNull("source");
            }
            using (IEnumerator<IWrapperWithPart<TSource>> e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                {
                    AuditLastLambdaMetaData(operatorLambdaMetaData);
                    throw Error.NoElements();
                }
                var first = e.Current;
                AuditLastSourceWrapper(operatorLambdaMetaData, first);
                if (e.MoveNext())
                {
                    AuditLastSourceWrapper(operatorLambdaMetaData, e.Current);
                    throw Error.MoreThanOneElement();
                }
                var prevFlowNode = GetWrapperNode(first);
                var w = Wrap(first);
                AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, true);
                return new[] { w };
            }
        }

        /// <summary>
        /// Reads the whole source: non-matching items get fake edges as they are read, while
        /// matches are collected and decided after the loop. One match gets the real edge labelled
        /// true and is returned. With several matches, each except the last gets a fake edge, the
        /// last is stored in _lastSourceWrapper and MoreThanOneMatch is thrown. For parts 1, 2, 3,
        /// 4 with an even test, 1 and 3 get fake edges in the loop, then 2 does, and 4 is stored.
        /// No match throws NoMatch.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapSingle<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;
            AuditLastLambdaMetaData(operatorLambdaMetaData);
            Func<IWrapperWithPart<TSource>, bool> wrappedPredicate = w => predicate(w.Part);
            if (source == null)
            {
                throw Error.ArgumentNull("source");
            }
            if (predicate == null)
            {
                throw Error.ArgumentNull("predicate");
            }
            IWrapperWithPart<TSource> lastMatch = null;
            var match = Wrap(default(TSource));
            long count = 0L;
            var falseWrappers = new List<IWrapperWithPart<TSource>>();
            foreach (IWrapperWithPart<TSource> w in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);
                var wrappedW = Wrap(w);

                // The predicate is tested on the incoming wrapper, while wrappedW is kept as the
                // candidate, so a single match is returned in the wrapper made on this pass.
                if (wrappedPredicate(w))
                {
                    lastMatch = w;
                    match = wrappedW;
                    falseWrappers.Add(w);
                    count += 1L;
                }
                else
                {
                    var prevFlowNode = GetWrapperNode(w);
                    AddFakeTarget(prevFlowNode, wrappedW, operatorLambdaMetaData, false);
                }
            }
            if (count != 0L)
            {
                if (count == 1L)
                {
                    var prevFlowNode = GetWrapperNode(lastMatch);
                    AddRealTarget(prevFlowNode, match, operatorLambdaMetaData, true);
                    return new[] {match};
                }

                // Earlier matches are wrapped again here because only the last match's wrapper was
                // kept in the loop; the comparison with lastMatch is by reference.
                foreach (var w in falseWrappers)
                {
                    if (w != lastMatch)
                    {
                        var prevFlowNode = GetWrapperNode(w);
                        var wrappedW = Wrap(w);
                        AddFakeTarget(prevFlowNode, wrappedW, operatorLambdaMetaData, false);
                    }
                }
                // Set just before throwing, so it holds the last match when MoreThanOneMatch
                // propagates.
                _lastSourceWrapper = lastMatch;
                throw Error.MoreThanOneMatch();
            }
            AuditLastLambdaMetaData(operatorLambdaMetaData);
            throw Error.NoMatch();
        }
        #endregion

        #region SingleOrDefault

        /// <summary>
        /// Like WrapSingle, but an empty source returns a default wrapper on its own node instead
        /// of throwing; two or more items still throw MoreThanOneElement after the second is
        /// reported.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapSingleOrDefault<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
               OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            if (source == null)
            {
                throw Error.ArgumentNull("source");
            }
            using (IEnumerator<IWrapperWithPart<TSource>> e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                {
                    var defaultWrapper = Wrap(default(TSource));
                    AddNode(defaultWrapper, operatorLambdaMetaData, true);
                    return new[] { defaultWrapper };
                }
                var wrapper = e.Current;
                AuditLastSourceWrapper(operatorLambdaMetaData, wrapper);
                
                if (e.MoveNext())
                {
                    var second = e.Current;
                    AuditLastSourceWrapper(operatorLambdaMetaData, second);
                    throw Error.MoreThanOneElement();
                }
                var prevWrapper = wrapper;
                var prevFlowNode = GetWrapperNode(prevWrapper);
                var w = Wrap(prevWrapper);
                AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, true);
                return new[] { w };
            }

        }

        /// <summary>
        /// Same counting as the predicate form of WrapSingle. wrappedDefault starts as a wrapped
        /// default(TSource) and is replaced by each match's wrapper. With no match the default is
        /// returned through AddOrGetNode; with one match the match's wrapper gets the real edge and
        /// is returned.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapSingleOrDefault<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            Func<IWrapperWithPart<TSource>, bool> wrappedPredicate = w => predicate(w.Part);
            IWrapperWithPart<TSource> lastMatch = null;
            if (source == null)
            {
                throw Error.ArgumentNull("source");
            }
            if (predicate == null)
            {
                throw Error.ArgumentNull("predicate");
            }
            var wrappedDefault = Wrap(default(TSource));
            long count = 0L;
            var falseWrappers = new List<IWrapperWithPart<TSource>>();

            foreach (var w in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);
                var wrappedW = Wrap(w);
                if (wrappedPredicate(w))
                {
                    lastMatch = w;
                    wrappedDefault = wrappedW;
                    falseWrappers.Add(w);
                    count += 1L;
                }
                else
                {
                    var prevFlowNode = GetWrapperNode(w);
                    AddFakeTarget(prevFlowNode, wrappedW, operatorLambdaMetaData, false);
                }
            }
            if (count == 0L)
            {
                AddOrGetNode(wrappedDefault, operatorLambdaMetaData, true);
                return new[] {wrappedDefault};
            }
            if (count == 1L)
            {
                var prevFlowNode = GetWrapperNode(lastMatch);
                AddRealTarget(prevFlowNode, wrappedDefault, operatorLambdaMetaData, true);
                return new[] { wrappedDefault };
            }

            foreach (var w in falseWrappers)
            {
                if (w != lastMatch)
                {
                    var prevFlowNode = GetWrapperNode(w);
                    var wrappedW = Wrap(w);
                    AddFakeTarget(prevFlowNode, wrappedW, operatorLambdaMetaData, false);
                }
            }
            _lastSourceWrapper = lastMatch;
            throw Error.MoreThanOneMatch();
        }
        #endregion

        #region ElementAt

        /// <summary>
        /// Enumerable.ElementAt throws ArgumentOutOfRangeException for an index outside the source,
        /// before any edge is added; only the chosen item is linked, labelled with its Payload.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapElementAt<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            int index, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            var wrapperToWrap = source.ElementAt(index);
            var prevFlowNode = GetWrapperNode(wrapperToWrap);
            var w = Wrap(wrapperToWrap);
            AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, w.Payload);

            return new[] { w };
        }

        /// <summary>
        /// Counts index down once per item and returns the item reached when it hits zero; items
        /// passed over get no edges. For index 2 over a, b, c the count goes 2, 1, 0 and c is
        /// returned. A negative index skips enumeration, and an index past the end falls back to a
        /// default wrapper node.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<TSource>> WrapElementAtOrDefault<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            int index, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.OneToZeroOrOne).PreferDisplayConsumedItems = true;

            AuditLastLambdaMetaData(operatorLambdaMetaData);

            if (source == null)
            {
                throw Error.ArgumentNull("source");
            }
            if (index >= 0)
            {
                using (IEnumerator<IWrapperWithPart<TSource>> e = source.GetEnumerator())
                {
                    while (e.MoveNext())
                    {
                        if (index == 0)
                        {
                            var wrapperToWrap = e.Current;

                            var flowNode = GetWrapperNode(wrapperToWrap);
                            var w = Wrap(wrapperToWrap);
                            AddRealTarget(flowNode, w, operatorLambdaMetaData, w.Payload);
                            return new[] { w };
                        }
                        index--;
                    }
                }
            }
            var defaultWrapper = Wrap(default(TSource));

            AddNode(defaultWrapper, operatorLambdaMetaData, true);

            return new[] { defaultWrapper };
        }
        #endregion

        #region Any

        /// <summary>
        /// Only the first item is read. It is reported, and a true result wrapped together with
        /// that item is linked from its node with a null label. An empty source gives a false
        /// wrapper on its own node.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<bool>> WrapAny<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0,
                OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;

            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            using (IEnumerator<IWrapperWithPart<TSource>> e = source.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    var wrapperToWrap = e.Current;
                    
                    AuditLastSourceWrapper(operatorLambdaMetaData, wrapperToWrap);

                    var prevFlowNode = GetWrapperNode(wrapperToWrap);

                    var w = Wrap(true, wrapperToWrap);
                    AddRealTarget(prevFlowNode, w, operatorLambdaMetaData, null);
                    return new[] { w };
                }
            }

            var defaultWrapper = Wrap(false);
            AddNode(defaultWrapper, operatorLambdaMetaData, true);

            return new[] { defaultWrapper };
        }
        
        /// <summary>
        /// Items failing the predicate are collected until one passes. On a pass, the collected
        /// items are linked with non-real edges to a false wrapper that is never returned, and the
        /// passing item gets a real edge to a true result. If none pass, that false wrapper is
        /// returned and every item links to it with real edges. For parts 1, 3, 4 with an even
        /// test, 1 and 3 go to the unused false node and 4 to the true result.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<bool>> WrapAny<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, 
                OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }
            var defaultWrapper = Wrap(false);
            var falseWrappers = new List<IWrapper>();

            foreach (var w in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);
                
                // The predicate is called on Part directly and failing items are not rewrapped, so
                // their edges start at the nodes the previous operator produced.
                if (predicate(w.Part))
                {
                    if (0 < falseWrappers.Count)
                    {
                        AddNodesForFalseWrappers<TSource>(falseWrappers, defaultWrapper, false, operatorLambdaMetaData);
                    }
                    var wrappedResult = Wrap(true, w);
                    var wrappedWPrevNode = GetWrapperNode(w);
                    AddRealTarget(wrappedWPrevNode, wrappedResult, operatorLambdaMetaData, true);
                    return new[] { wrappedResult };
                }
                falseWrappers.Add(w);
            }

            AddNodesForFalseWrappers<TSource>(falseWrappers, defaultWrapper, true, operatorLambdaMetaData);

            return new[] {defaultWrapper};
        }

        /// <summary>
        /// Gives the false wrapper a node through AddOrGetNode and links each collected item to it
        /// with an edge labelled false; realEdges is passed to both the node call and every edge
        /// call.
        /// </summary>
        private static void AddNodesForFalseWrappers<TSource>(List<IWrapper> falseWrappersSource,
            IWrapper falseWrapper, bool realEdges, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            var defaultWrapperNode = AddOrGetNode(falseWrapper, operatorLambdaMetaData, realEdges);
            foreach (var falseEntry in falseWrappersSource)
            {
                AddEdge(GetWrapperNode(falseEntry), defaultWrapperNode, false, realEdges);
            }
        }
        #endregion
        
        #region All

        /// <summary>
        /// Mirror of the predicate form of WrapAny. Passing items are collected, and the first
        /// failing item ends the walk with a real edge labelled false to a false result wrapped
        /// with it. The collected items go to AddWrapAllWithPredicateTrueWrappers with realEdges
        /// false. If every item passes, including when the source is empty, they go to that helper
        /// with realEdges true and the true wrapper is returned.
        /// </summary>
        public static IEnumerable<IWrapperWithPart<bool>> WrapAll<TSource>(this IEnumerable<IWrapperWithPart<TSource>> source,
            Func<TSource, bool> predicate, OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1,
                OperationConnectionType.ManyToOne).PreferDisplayConsumedItems = true;
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }
            var defaultWrapper = Wrap(true);
            var trueWrappersToCallPredicate = new List<IWrapper>();

            foreach (var w in source)
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);
                if (!predicate(w.Part))
                {
                    // Called even when no item passed before the failure, unlike the count check
                    // in WrapAny.
                    AddWrapAllWithPredicateTrueWrappers<TSource>(trueWrappersToCallPredicate, defaultWrapper, false, operatorLambdaMetaData);
                    var wrappedResult = Wrap(false, w);
                    var wrappedWPrevNode = GetWrapperNode(w);
                    AddRealTarget(wrappedWPrevNode, wrappedResult, operatorLambdaMetaData, false);
                    return new[] { wrappedResult };
                }
                trueWrappersToCallPredicate.Add(w);
            }

            AddWrapAllWithPredicateTrueWrappers<TSource>(trueWrappersToCallPredicate, defaultWrapper, true, operatorLambdaMetaData);

            return new[] {defaultWrapper};
        }
        #endregion
    }
}
