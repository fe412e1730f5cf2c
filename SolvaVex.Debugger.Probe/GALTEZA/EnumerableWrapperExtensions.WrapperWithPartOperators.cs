/*
 * LINQ-style operators for sequences of IWrapperWithPart values that, besides filtering or
 * combining elements as the standard operators do, report each element to a flow graph. Every
 * operator first calls AuditOperationRepresentation, then for each element from the wrapped source
 * calls AuditLastSourceWrapper, looks up its FlowNode with GetWrapperNode and wraps it with Wrap.
 * Elements that pass are recorded with AddRealTarget and yielded; rejected ones are recorded with
 * AddFakeTarget. All operators are iterators, so none of this, not even the asserts, runs until
 * enumeration starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
    public static partial class EnumerableWrapperExtensions 
 {
        public static IEnumerable<IWrapperWithPart<TSource>> Where_WrapperWithPart<TSource>(               
                                                this IEnumerable<IWrapperWithPart<TSource>> source,
                                                Func<TSource, int, bool> predicate,
                                                OperatorLambdaMetaData lambdaMetaData)
        {
            // Runs on the first MoveNext, not when Where_WrapperWithPart is called, because this
            // is an iterator method.
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne);
            
            Debug.Assert(source != null);
            Debug.Assert(predicate != null);

            // Adapts the caller's predicate on TSource to one on wrappers by passing it the
            // wrapper's Part.
            Func<IWrapperWithPart<TSource>, int, bool> wrapped_predicate = (x, i) => predicate(x.Part, i);
            // Starts at -1 and is incremented before use, so the first element gets index 0, as in
            // Enumerable.Where.
            int index = -1;
            IWrapper wrapper;
            IWrapperWithPart<TSource> wrapper_with_part;
            foreach (var w in source.Select(w => Wrap(w)))
            {
                wrapper_with_part = w;
                index++;
                wrapper = wrapper_with_part.FirstSourceWrapper; // FirstSourceWrapper
                AuditLastSourceWrapper(lambdaMetaData, wrapper);
                // The predicate is evaluated on FirstSourceWrapper cast back to
                // IWrapperWithPart<TSource>, not on w, so it sees that wrapper's Part.
                if (wrapped_predicate((IWrapperWithPart<TSource>)wrapper, index))
                {
                    AddRealTarget(GetWrapperNode(wrapper), w, lambdaMetaData, true);
                    yield return w;
                    continue;
                }
                AddFakeTarget(GetWrapperNode(wrapper), w, lambdaMetaData, false);
            }
        }

        public static IEnumerable<IWrapperWithPart<TSource>> Distinct_WrapperWithPart<TSource>(
            this IEnumerable<IWrapperWithPart<TSource>> source,
            IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
        {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.OneToZeroOrOne);
            Debug.Assert(source != null);

            // Passing a null comparer makes HashSet use the default equality comparer for TSource.
            var set = new HashSet<TSource>(comparer);

            foreach (var e in source)
            {
                AuditLastSourceWrapper(lambdaMetaData, e);
                FlowNode node = GetWrapperNode(e);
                IWrapperWithPart<TSource> wrapper_with_part = Wrap(e);
                // For Parts 1, 2, 1 the first two are new and yielded; the third 1 is already in
                // the set and is recorded only as a fake target.
                if (!set.Contains(e.Part))
                {
                    set.Add(e.Part);
                    AddRealTarget(node, wrapper_with_part, lambdaMetaData, true);
                    yield return wrapper_with_part;
                    continue;
                }
                AddFakeTarget(node, wrapper_with_part, lambdaMetaData, false);
            }
        }

        public static IEnumerable<IWrapperWithPart<TSource>> Union_WrapperWithPart<TSource>(
            this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second,
            IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
        {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.ManyToOne);
            Debug.Assert(first != null);
            Debug.Assert(second != null);

            // Shared by both loops, so a value from second that equals a Part already yielded from
            // first is skipped.
            var set = new HashSet<TSource>(comparer);
            foreach (var e in first)
            {
                AuditLastSourceWrapper(lambdaMetaData, e);

                FlowNode e_node = GetWrapperNode(e);
                IWrapperWithPart<TSource> wrapper_with_part = Wrap(e);

                if (!set.Contains(e.Part))
                {
                    set.Add(e.Part);
                    AddRealTarget(e_node, wrapper_with_part, lambdaMetaData, true);
                    yield return wrapper_with_part;
                    continue;                        
                }
                AddFakeTarget(e_node, wrapper_with_part, lambdaMetaData, false);
            }
            // Elements of second are plain TSource values with no source wrapper or node, so they
            // are not audited and are recorded with AddNode instead of AddRealTarget.
            foreach (var e in second)
            {
                // Duplicates from second are skipped silently, with no fake target recorded.
                if (set.Contains(e))
                {
                    continue;
                }
                var wrapper_with_part = Wrap(e);
                set.Add(e);
                AddNode(wrapper_with_part, lambdaMetaData, true);
                yield return wrapper_with_part;
            }
        }

        public static IEnumerable<IWrapperWithPart<TSource>> Intersect_WrapperWithPart<TSource>(this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second,
            IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
        {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.OneToZeroOrOne);

            Debug.Assert(first != null);
            Debug.Assert(second != null);

            // Built from second up front, so second is fully enumerated on the first MoveNext.
            var set = new HashSet<TSource>(second, comparer);
            foreach (var e in first)
            {
                AuditLastSourceWrapper(lambdaMetaData, e);

                FlowNode e_node = GetWrapperNode(e);
                IWrapperWithPart<TSource> wrapper_with_part = Wrap(e);
                // Remove succeeds only once per value, so each shared value is yielded once; with
                // first Parts 1, 1, 2 and second {1}, only the first 1 is yielded and the rest
                // become fake targets.
                if (set.Remove(e.Part))
                {
                    AddRealTarget(e_node, wrapper_with_part, lambdaMetaData, true);
                    yield return wrapper_with_part;
                    continue;
                }
                AddFakeTarget(e_node, wrapper_with_part, lambdaMetaData, false);
            }
        }

        public static IEnumerable<IWrapperWithPart<TSource>> Except_WrapperWithPart<TSource>(
            this IEnumerable<IWrapperWithPart<TSource>> first, IEnumerable<TSource> second,
            IEqualityComparer<TSource> comparer, OperatorLambdaMetaData lambdaMetaData)
        {
            AuditOperationRepresentation(lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 0, OperationConnectionType.OneToZeroOrOne);

            Debug.Assert(first != null);
            Debug.Assert(second != null);

            // Starts with the values to exclude; Parts added below then also block later
            // duplicates from first.
            var set = new HashSet<TSource>(second, comparer);
        
            foreach (var e in first)
            {
                AuditLastSourceWrapper(lambdaMetaData, e);
                FlowNode e_node = GetWrapperNode(e);
                IWrapperWithPart<TSource> wrapper_with_part = Wrap(e);
                
                // Add returns true only for a value not yet present; with first Parts 3, 3, 4 and
                // second {4}, only the first 3 is yielded.
                if (set.Add(e.Part))
                {
                    AddRealTarget(e_node, wrapper_with_part, lambdaMetaData, true);

                    yield return wrapper_with_part;
                    continue;
                }
                AddFakeTarget(e_node, wrapper_with_part, lambdaMetaData, false);
            }
        }

        public static IEnumerable<IWrapperWithPart<TSource>> AsEnumerable_WrapperWithPart<TSource>(
            this IEnumerable<IWrapperWithPart<TSource>> source,
            OperatorLambdaMetaData operatorLambdaMetaData)
        {
            AuditOperationRepresentation(operatorLambdaMetaData, ExtensionRepresentationType.ConsumedProduced, 0, OperationConnectionType.OneToOne);

            // The audit sits inside the Select lambda, so it runs per element as the foreach pulls
            // it, keeping it in step with the AddRealTarget call for that element.
            IEnumerable<IWrapperWithPart<TSource>> wrapped_source = source.Select(w =>
            {
                AuditLastSourceWrapper(operatorLambdaMetaData, w);
                return Wrap(w);
            }).AsEnumerable();

            foreach (var wrapper_with_part in wrapped_source)
            {
                // Every element passes through; the node comes from FirstSourceWrapper and the
                // last argument is the wrapper's Payload rather than a fixed true.
                AddRealTarget(GetWrapperNode(wrapper_with_part.FirstSourceWrapper), wrapper_with_part, operatorLambdaMetaData, wrapper_with_part.Payload);
                yield return wrapper_with_part;
            }
        }
    }
}
