/*
 * Re-implements a lookup's hash table, a wrapped dictionary and a multi-key sort over wrapped
 * elements, so that each step can record flow nodes and edges. LookupWrapper keeps groupings in a
 * chained hash table, and the groupings also form a circular list in insertion order.
 * OrderedEnumerable builds a chain of EnumerableSorter links with the primary key at the head,
 * then replays one sort per key depth and links each element to its source node. Selector failures
 * are recorded as exception edges or nodes and then rethrown as HandledOperatorWrapperException.
 * SafeEnumerable lets that exception pass, but turns any other failure into an exception node that
 * ends the sequence.
 */
using GALTEZA;

// ReSharper disable once CheckNamespace
namespace GALTEZA
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using DebuggerShared.Visualizer.FluentAnalysis;

    /// <summary>
    /// A class that extends enumerable and provides wrapped versions for some of the methods on IEnumerable.
    /// </summary>
    public static partial class EnumerableWrapperExtensions
    {
        /// <summary>
        /// A class that wraps ILookup of TKey,TElement.
        /// </summary>
        /// <typeparam name="TKey">The type of the t key.</typeparam>
        /// <typeparam name="TElement">The type of the t element.</typeparam>
        public partial class LookupWrapper<TKey, TElement> : IEnumerable<IWrapperWithPart<IGrouping<TKey, TElement>>>
        {
            /// <summary>
            /// Finds the grouping for key by walking the bucket chain for its hash, comparing the
            /// cached hash first and calling the comparer only when the hashes match. When nothing
            /// matches and create is true, it inserts a new grouping and returns it; otherwise it
            /// returns null. A null key hashes to 0 and is still matched through the comparer.
            /// </summary>
            internal Grouping GetGrouping(TKey key, bool create)
            {
                int hashCode = this.InternalGetHashCode(key);
                for (Grouping grouping = _groupings[hashCode % _groupings.Length]; grouping != null; grouping = grouping.hashNext)
                {
                    if (grouping.hashCode == hashCode && _comparer.Equals(grouping.key, key))
                    {
                        return grouping;
                    }
                }
                if (create)
                {
                    // The table grows once the grouping count reaches the bucket count, so buckets
                    // average at most one grouping each.
                    if (_count == _groupings.Length)
                    {
                        Resize();
                    }
                    // The bucket index is taken after any resize, because it depends on the
                    // current array length.
                    int index = hashCode % _groupings.Length;
                    Grouping newGrouping = new Grouping();
                    newGrouping.key = key;
                    newGrouping.hashCode = hashCode;
                    // A new grouping starts with room for one element, and Grouping.Add doubles
                    // the array as it fills.
                    newGrouping.elements = new TElement[1];
                    newGrouping.hashNext = _groupings[index];


                    _groupings[index] = newGrouping;
                    // _lastGrouping is the tail of a circular list, and its next is the first
                    // grouping; a lone grouping points to itself. Example: after adding A then B,
                    // A.next is B and B.next is A, with B as the tail, so walking from the tail's
                    // next yields A, B in insertion order.
                    if (_lastGrouping == null)
                    {
                        newGrouping.next = newGrouping;
                    }
                    else
                    {
                        newGrouping.next = _lastGrouping.next;
                        _lastGrouping.next = newGrouping;
                    }
                    _lastGrouping = newGrouping;
                    _count++;
                    return newGrouping;
                }
                return null;
            }


            /// <summary>
            /// Rebuilds the buckets at twice the count plus one, so 7 groupings get 15 buckets. It
            /// walks the circular list from the first grouping to the tail and pushes each grouping
            /// onto its new bucket chain using its cached hashCode. The insertion-order list is
            /// left untouched, and checked arithmetic throws OverflowException instead of wrapping
            /// around.
            /// </summary>
            private void Resize()
            {
                int newSize = checked(this._count * 2 + 1);
                Grouping[] newGroupings = new Grouping[newSize];
                Grouping next = this._lastGrouping;
                do
                {
                    next = next.next;
                    int bucketIndex = next.hashCode % newSize;
                    next.hashNext = newGroupings[bucketIndex];
                    newGroupings[bucketIndex] = next;
                }
                while (next != this._lastGrouping);
                this._groupings = newGroupings;
            }


            /// <summary>
            /// Hashes through the lookup's comparer. The AND with a positive mask clears the sign
            /// bit, so the modulo bucket index in GetGrouping and Resize is never negative.
            /// </summary>
            internal int InternalGetHashCode(TKey key)
            {
                if ((object)key != null)
                {
                    return this._comparer.GetHashCode(key) & 2147483642;
                }
                return 0;
            }


            /// <summary>
            /// A grouping for the wrapper.
            /// </summary>
            [DebuggerDisplay("Key: {Key}  Count: {Count}")]
            public class Grouping : IGrouping<TKey, TElement>, IEnumerable<TElement>, IEnumerable, IList<TElement>, ICollection<TElement>
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal TKey key;


                /// <summary>
                /// The masked hash is cached so that lookups can compare it before calling the
                /// comparer, and so that Resize can rehash without calling the comparer again.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal int hashCode;


                /// <summary>
                /// Backing store: only the first count slots hold elements, and the rest is spare
                /// capacity.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal TElement[] elements;


                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal int count;


                /// <summary>
                /// Next grouping in the same hash bucket chain.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal EnumerableWrapperExtensions.LookupWrapper<TKey, TElement>.Grouping hashNext;


                /// <summary>
                /// Next grouping in the circular insertion-order list kept by the lookup.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal EnumerableWrapperExtensions.LookupWrapper<TKey, TElement>.Grouping next;



                /// <summary>
                /// Appends an element, doubling the array when it is full (1, 2, 4, ...); checked
                /// arithmetic throws OverflowException if the doubling overflows.
                /// </summary>
                internal void Add(TElement element)
                {
                    if (this.elements.Length == this.count)
                        Array.Resize<TElement>(ref this.elements, checked(this.count * 2));
                    this.elements[this.count] = element;
                    this.count = this.count + 1;
                }

                /// <summary>
                /// Cuts the spare capacity off the end, so elements holds exactly count items before
                /// it goes to a result selector.
                /// </summary>
                internal void trimmedFromEnd()
                {
                    if (this.elements.Length != this.count)
                        Array.Resize<TElement>(ref this.elements, this.count);
                }

                /// <summary>
                /// Gets the enumerator.
                /// </summary>
                /// <returns>returns the enumertor.</returns>
                public IEnumerator<TElement> GetEnumerator()
                {
                    // Yields only the filled slots, so spare capacity is never exposed.
                    for (int i = 0; i < count; i++)
                        yield return elements[i];
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return GetEnumerator();
                }

                /// <summary>
                /// Gets the key.
                /// </summary>
                public TKey Key
                {
                    get { return key; }
                }

                /// <summary>
                /// Gets the number of elements.
                /// </summary>
                public int Count
                {
                    get { return count; }
                }

                /// <summary>
                /// Reports itself as read-only; every mutating ICollection and IList member below
                /// throws what Error.NotSupported returns.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                bool ICollection<TElement>.IsReadOnly
                {
                    get { return true; }
                }

                void ICollection<TElement>.Add(TElement item)
                {
                    throw Error.NotSupported();
                }

                void ICollection<TElement>.Clear()
                {
                    throw Error.NotSupported();
                }

                bool ICollection<TElement>.Contains(TElement item)
                {
                    // Searches only the filled range, so default values in spare slots cannot
                    // match.
                    return Array.IndexOf(elements, item, 0, count) >= 0;
                }

                void ICollection<TElement>.CopyTo(TElement[] array, int arrayIndex)
                {
                    // Copies count elements, not the whole backing array.
                    Array.Copy(elements, 0, array, arrayIndex, count);
                }

                bool ICollection<TElement>.Remove(TElement item)
                {
                    throw Error.NotSupported();
                }

                int IList<TElement>.IndexOf(TElement item)
                {
                    return Array.IndexOf(elements, item, 0, count);
                }

                void IList<TElement>.Insert(int index, TElement item)
                {
                    throw Error.NotSupported();
                }

                void IList<TElement>.RemoveAt(int index)
                {
                    throw Error.NotSupported();
                }

                TElement IList<TElement>.this[int index]
                {
                    get
                    {
                        // The bounds check uses count rather than the array length, so spare slots
                        // cannot be reached.
                        if (index < 0 || index >= count) throw Error.ArgumentOutOfRange("index");
                        return elements[index];
                    }
                    set { throw Error.NotSupported(); }
                }

                /// <summary>
                /// RootHidden makes the debugger show the filled elements directly in place of this
                /// property, trimmed to Count.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
                public TElement[] ZZZ_ItemsShownInDebugger => elements.Take(Count).ToArray();
            }
        }

        /// <summary>
        /// Shares one zero-length array per element type.
        /// </summary>
        private class EmptyEnumerable<TElement>
        {
            public static readonly TElement[] Instance = new TElement[0];
        }

        /// <summary>
        /// Wraps a sequence so that an exception thrown while enumerating it is recorded as an
        /// exception node under the operator's lambda metadata instead of propagating. Each
        /// GetEnumerator call builds its own enumerator over the inner sequence.
        /// </summary>
        private class SafeEnumerable<TSource> : IEnumerable<TSource>
        {
            private readonly IEnumerable<TSource> _innerEnumerable;
            private readonly OperatorLambdaMetaData _lambdaMetaData;

            public SafeEnumerable(IEnumerable<TSource> innerEnumerable,
                OperatorLambdaMetaData lambdaMetaData)
            {
                _innerEnumerable = innerEnumerable;
                _lambdaMetaData = lambdaMetaData;
            }

            public IEnumerator<TSource> GetEnumerator()
            {
                return new SafeEnumerator<TSource>(_innerEnumerable, _lambdaMetaData);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return new SafeEnumerator<TSource>(_innerEnumerable, _lambdaMetaData);
            }

            private class SafeEnumerator<TEnumeratorSource> : IEnumerator<TEnumeratorSource>
            {
                private readonly IEnumerable<TEnumeratorSource> _originalEnumerableSource;
                private readonly OperatorLambdaMetaData _lambdaMetaData;
                private IEnumerator<TEnumeratorSource> _originalEnumerator;

                public SafeEnumerator(IEnumerable<TEnumeratorSource> originalEnumerableSource,
                    OperatorLambdaMetaData lambdaMetaData)
                {
                    _originalEnumerableSource = originalEnumerableSource;
                    _lambdaMetaData = lambdaMetaData;
                }

                /// <summary>
                /// Disposes the inner enumerator only if MoveNext has created it.
                /// </summary>
                public void Dispose()
                {
                    _originalEnumerator?.Dispose();
                }

                /// <summary>
                /// The inner enumerator is created on the first MoveNext, so a failing
                /// GetEnumerator is caught as well. A HandledOperatorWrapperException has already
                /// been recorded by the selector that threw it and is passed on unchanged. Any
                /// other exception becomes an exception node and ends the sequence by returning
                /// false.
                /// </summary>
                public bool MoveNext()
                {
                    if (_originalEnumerator == null) _originalEnumerator = _originalEnumerableSource.GetEnumerator();
                    try
                    {
                        return _originalEnumerator.MoveNext();
                    }
                    catch (HandledOperatorWrapperException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        AddExceptionNode(CreateNewExceptionWrapper(e), _lambdaMetaData);
                        return false;
                    }
                }

                public void Reset()
                {
                    _originalEnumerator?.Reset();
                }

                /// <summary>
                /// Reads the inner enumerator, so it is only valid after MoveNext has been called.
                /// </summary>
                public TEnumeratorSource Current => _originalEnumerator.Current;

                object IEnumerator.Current => Current;

            }
        }

        /// <summary>
        /// Marks a failure that is already recorded in the flow graph, so SafeEnumerator rethrows
        /// it instead of adding a second exception node. OriginalException keeps the selector's
        /// exception.
        /// </summary>
        private class HandledOperatorWrapperException : Exception
        {
            private readonly Exception _originalException;

            public HandledOperatorWrapperException()
            {
            }

            public HandledOperatorWrapperException(Exception originalException)
            {
                _originalException = originalException;
            }

            public Exception OriginalException
            {
                get { return _originalException; }
            }
        }

        /// <summary>
        /// Compares two IWrapperWithPart by there part using the passed comparer or the part's comparer.
        /// </summary>
        /// <typeparam name="TSource">The generic type.</typeparam>
        public class WrapperEqualityComparer<TSource> : IEqualityComparer<IWrapperWithPart<TSource>>
        {
            private readonly IEqualityComparer<TSource> _comparer;

            /// <summary>
            /// Initializes a new instance of the <see cref="WrapperEqualityComparer{TSource}"/> class.
            /// </summary>
            /// <param name="comparer">The comparer which will be used to compare between the parts.</param>
            public WrapperEqualityComparer(IEqualityComparer<TSource> comparer = null)
            {
                _comparer = comparer;
            }

            /// <summary>
            /// Determines whether the specified objects are equal.
            /// </summary>
            /// <param name="x">The first object of type T to compare.</param>
            /// <param name="y">The second object of type T to compare.</param>
            /// <returns>
            /// True if the specified objects are equal; otherwise, false.
            /// </returns>
            public bool Equals(IWrapperWithPart<TSource> x, IWrapperWithPart<TSource> y)
            {
                // Without a comparer this resolves to the static object.Equals, which treats two
                // null parts as equal and otherwise calls the first part's own Equals.
                if (_comparer == null) return Equals(x.Part, y.Part);
                return _comparer.Equals(x.Part, y.Part);
            }

            /// <summary>
            /// Returns a hash code for the specified object.
            /// </summary>
            /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
            /// <returns>
            /// A hash code for the specified object.
            /// </returns>
            /// <exception cref="T:System.ArgumentNullException">
            /// The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.
            /// </exception>
            public int GetHashCode(IWrapperWithPart<TSource> obj)
            {
                // Without a comparer the part's own GetHashCode is used, so this path requires a
                // non-null part.
                if (_comparer == null) return obj.Part.GetHashCode();
                return _comparer.GetHashCode(obj.Part);
            }
        }

        /// <summary>
        /// Carries one position of a sequence comparison: the first side's wrapper, the second
        /// side's raw value, whether each side still had an element, and whether the two compared
        /// equal.
        /// </summary>
        private class WrapSequenceEqualHelper<TSource>
        {
            public WrapSequenceEqualHelper(IWrapperWithPart<TSource> firstInstanceWrapper, TSource secondInstance, bool firstInstanceHasValue, bool secondInstanceHasValue, bool isEqualse)
            {
                FirstInstanceWrapper = firstInstanceWrapper;
                SecondInstance = secondInstance;
                FirstInstanceHasValue = firstInstanceHasValue;
                SecondInstanceHasValue = secondInstanceHasValue;
                IsEqualse = isEqualse;
            }

            public IWrapperWithPart<TSource> FirstInstanceWrapper { get; private set; }
            public TSource SecondInstance { get; private set; }
            public bool FirstInstanceHasValue { get; private set; }
            public bool SecondInstanceHasValue { get; private set; }
            public bool IsEqualse { get; private set; }
        }

        /// <summary>
        /// A defualt func wrapper.
        /// </summary>
        /// <typeparam name="TElement">The generic type.</typeparam>
        internal class IdentityFunction<TElement>
        {
            /// <summary>
            /// Gets the instance.
            /// </summary>
            public static Func<TElement, TElement> Instance => x => x;
        }

        /// <summary>
        /// A wrapped dictionary.
        /// </summary>
        /// <typeparam name="TKey">The generic type.</typeparam>
        /// <typeparam name="TElement">The generic type.</typeparam>
        public class WrappedDictionary<TKey, TElement> : IEnumerable<IWrapperWithPart<KeyValuePair<TKey, TElement>>>
        {
            /// <summary>
            /// Holds the raw key/value pairs, while _keyToWrappedPairs maps the same keys to the
            /// wrapped pairs that enumeration yields. Both dictionaries use the same comparer, so
            /// they accept and reject the same keys.
            /// </summary>
            private readonly Dictionary<TKey, TElement> _internalDictionary;
            private readonly Dictionary<TKey, IWrapperWithPart<KeyValuePair<TKey, TElement>>> _keyToWrappedPairs;
            private readonly bool _traceSelector;
            private readonly bool _traceElementSelector;
            private readonly OperatorLambdaMetaData _lambdaMetaData;

            internal WrappedDictionary(IEqualityComparer<TKey> comparer, bool traceSelector, bool traceElementSelector, OperatorLambdaMetaData lambdaMetaData)
            {
                _traceSelector = traceSelector;
                _traceElementSelector = traceElementSelector;
                _lambdaMetaData = lambdaMetaData;
                _internalDictionary = new Dictionary<TKey, TElement>(comparer);
                _keyToWrappedPairs = new Dictionary<TKey, IWrapperWithPart<KeyValuePair<TKey, TElement>>>(comparer);
            }

            /// <summary>
            /// Records one source element. It audits the element and captures its flow node before
            /// the pair is wrapped, then runs both selectors and stores the pair. Finally it adds a
            /// node for the wrapped pair and an edge from the source node labelled with the key. If
            /// a selector fails, HandledOperatorWrapperException is thrown before anything is
            /// stored.
            /// </summary>
            internal void Add<TSource>(IWrapperWithPart<TSource> sourceWrappedElement, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
            {
                AuditLastSourceWrapper(_lambdaMetaData, sourceWrappedElement);
                FlowNode previousNode = GetWrapperNode(sourceWrappedElement);
                var key = GetKeySelectorWithExceptionHandling(sourceWrappedElement, keySelector, _lambdaMetaData);
                var element = GetElementSelectorWithExceptionHandling(sourceWrappedElement, elementSelector, _lambdaMetaData);
                var wrappedElement = Wrap(new KeyValuePair<TKey, TElement>(key, element), sourceWrappedElement);

                // A duplicate key makes Dictionary.Add throw ArgumentException here, before the
                // second dictionary or the graph is touched, so the two dictionaries stay in step.
                _internalDictionary.Add(key, element);
                _keyToWrappedPairs.Add(key, wrappedElement);

                var newNode = AddNode(wrappedElement, _lambdaMetaData, true);
                FlowEdge edge = AddEdge(previousNode, newNode, key, true);
                // When element-selector tracing is on, the selected element is also attached to
                // the edge.
                if (_traceElementSelector)
                {
                    edge.AddAnnotation(element);
                }
            }

            /// <summary>
            /// Runs the key selector on the wrapped part. On failure it records an exception edge
            /// from this element and rethrows as HandledOperatorWrapperException, so SafeEnumerator
            /// does not record the failure a second time.
            /// </summary>
            private T1 GetKeySelectorWithExceptionHandling<TSource, T1>(IWrapperWithPart<TSource> wrapper, Func<TSource, T1> keySelector, OperatorLambdaMetaData lambdaMetaData)
            {
                try
                {
                    return keySelector(wrapper.Part);
                }
                catch (Exception e)
                {
                    AddExceptionEdge(wrapper, lambdaMetaData, e);
                    throw new HandledOperatorWrapperException(e);
                }
            }

            /// <summary>
            /// Follows the same record-then-rethrow pattern as the key selector, for the element
            /// selector.
            /// </summary>
            private T1 GetElementSelectorWithExceptionHandling<TSource, T1>(IWrapperWithPart<TSource> wrapper, Func<TSource, T1> elementSelector, OperatorLambdaMetaData lambdaMetaData)
            {
                try
                {
                    return elementSelector(wrapper.Part);
                }
                catch (Exception e)
                {
                    AddExceptionEdge(wrapper, lambdaMetaData, e);
                    throw new HandledOperatorWrapperException(e);
                }
            }

            /// <summary>
            /// Yields wrapped pairs rather than raw entries, so consumers keep each pair's link to
            /// its source element.
            /// </summary>
            public IEnumerator<IWrapperWithPart<KeyValuePair<TKey, TElement>>> GetEnumerator()
            {
                foreach (var wrappedPair in _keyToWrappedPairs)
                {
                    yield return wrappedPair.Value;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Base of a sort chain. The explicit wrapper-interface CreateOrderedEnumerable adds a
        /// secondary key by creating a child whose parent is this instance. The standard
        /// IOrderedEnumerable form throws NotSupportedException instead. The derived constructor
        /// sets source.
        /// </summary>
        internal abstract class OrderedEnumerable<TElement> : IWrapperOrderedEnumerable<IWrapperWithPart<TElement>>
        {
            internal readonly OperatorLambdaMetaData _lambdaMetaData;

            internal IEnumerable<IWrapperWithPart<TElement>> source;

            protected OrderedEnumerable(OperatorLambdaMetaData lambdaMetaData)
            {
                _lambdaMetaData = lambdaMetaData;
            }

            IWrapperOrderedEnumerable<IWrapperWithPart<TElement>> IWrapperOrderedEnumerable<IWrapperWithPart<TElement>>.CreateOrderedEnumerable<TKey>(Func<IWrapperWithPart<TElement>, TKey> keySelector, IComparer<TKey> comparer, bool descending, OperatorLambdaMetaData lambdaMetaData)
            {
                // The child sorts the same source; its parent link is set by the object
                // initializer after the constructor has left it null.
                return new OrderedEnumerable<TElement, TKey>(source, keySelector, comparer, descending, lambdaMetaData) { parent = this };
            }

            public IOrderedEnumerable<IWrapperWithPart<TElement>> CreateOrderedEnumerable<TKey>(Func<IWrapperWithPart<TElement>, TKey> keySelector, IComparer<TKey> comparer, bool descending)
            {
                throw new NotSupportedException();
            }

            internal abstract EnumerableSorter<TElement> GetEnumerableSorter(EnumerableSorter<TElement> next);

            /// <summary>
            /// Runs the whole sort when enumeration starts and yields from a finished list. The
            /// sorter chain returns one mapping per key depth. Each pass rewraps the elements in
            /// their original order, then for each output position j takes the element at
            /// mapping[j] and links it from its source node with that depth's metadata and key.
            /// Only the last pass fills the result. Example: sorting source [c, a, b] by letter
            /// gives mapping [1, 2, 0], so the positions take a, b and c.
            /// </summary>
            public IEnumerator<IWrapperWithPart<TElement>> GetEnumerator()
            {
                var resultList = new List<IWrapperWithPart<TElement>>();

                Buffer<TElement> buffer = new Buffer<TElement>(source);
                // Sorting is attempted only for a non-empty buffer, which is the precondition of
                // Sort.
                if (buffer.count > 0)
                {
                    var enumerableSorter = GetEnumerableSorter(null);
                    var throwException = false;
                    List<EnumerableSorterResults> resultsList = enumerableSorter.Sort(buffer.items, buffer.count, out throwException);
                    // Drops null slots from the buffer's item array.
                    List<IWrapperWithPart<TElement>> currentWrappedList = new List<IWrapperWithPart<TElement>>(buffer.items.Where(i => i != null));
                    List<IWrapperWithPart<TElement>> previousWrappedList = currentWrappedList;

                    for (int sorterResultIndex = 0; sorterResultIndex < resultsList.Count; sorterResultIndex++)
                    {
                        // Rewraps from currentWrappedList, which stays in original order, so
                        // indexMapping always refers to original positions.
                        previousWrappedList = currentWrappedList.Select(Wrap).ToList();
                        EnumerableSorterResults enumerableSorterResults = resultsList[sorterResultIndex];
                        int[] indexMapping = enumerableSorterResults.Mapping;
                        for (var j = 0; j < currentWrappedList.Count; j++)
                        {
                            IWrapperWithPart<TElement> currentWrapper = previousWrappedList[indexMapping[j]];
                            var previousNode = currentWrapper.FirstSourceWrapper;
                            // Keys are indexed by original element position, the same way as the
                            // mapping values.
                            AddRealTarget(GetWrapperNode(previousNode), currentWrapper, enumerableSorterResults.LambdaMetaData, enumerableSorterResults.Keys[indexMapping[j]]);
                            AuditLastSourceWrapper(enumerableSorterResults.LambdaMetaData, currentWrapper);
                            if (sorterResultIndex + 1 == resultsList.Count)
                            {
                                resultList.Add(currentWrapper);
                            }
                        }

                        currentWrappedList = previousWrappedList;
                    }

                    // A key failure is reported only after the stages that did run have been
                    // recorded; when Sort returned no results, nothing is yielded before this
                    // throw.
                    if (throwException)
                    {
                        throw new HandledOperatorWrapperException(new ApplicationException());
                    }
                }

                foreach (var wrapper in resultList)
                {
                    yield return wrapper;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// One sort key. The constructor wraps source in ToSafeEnumerable, so enumeration failures
        /// end the sequence as recorded exception nodes, and it replaces a null comparer with
        /// Comparer&lt;TKey&gt;.Default.
        /// </summary>
        internal class OrderedEnumerable<TElement, TKey> : OrderedEnumerable<TElement>
        {
            internal OrderedEnumerable<TElement> parent;
            internal Func<IWrapperWithPart<TElement>, TKey> keySelector;
            internal IComparer<TKey> comparer;
            internal bool descending;

            internal OrderedEnumerable(IEnumerable<IWrapperWithPart<TElement>> source, Func<IWrapperWithPart<TElement>, TKey> keySelector, IComparer<TKey> comparer, bool descending, OperatorLambdaMetaData lambdaMetaData) : base(lambdaMetaData)
            {
                if (source == null) throw Error.ArgumentNull("source");
                if (keySelector == null) throw Error.ArgumentNull("keySelector");

                this.source = source.ToSafeEnumerable(lambdaMetaData);
                parent = null;
                this.keySelector = keySelector;
                this.comparer = comparer ?? Comparer<TKey>.Default;
                this.descending = descending;

            }

            /// <summary>
            /// Builds the sorter chain backwards from the last key: each level creates its sorter
            /// with next set to the deeper one, then hands that sorter to its parent. For
            /// OrderBy(a).ThenBy(b), the b level builds Sb with no next, and the a level builds Sa
            /// with next Sb. Sa is returned as the head, so depth 0 is the primary key.
            /// </summary>
            internal override EnumerableSorter<TElement> GetEnumerableSorter(EnumerableSorter<TElement> next)
            {
                EnumerableSorter<TElement> sorter = new EnumerableSorter<TElement, TKey>(keySelector, comparer, descending, _lambdaMetaData, next);
                if (parent != null) sorter = parent.GetEnumerableSorter(sorter);
                return sorter;
            }
        }

        /// <summary>
        /// One sort stage: Mapping lists original element indices in sorted order, LambdaMetaData
        /// belongs to that stage's sorter, and Keys holds the boxed keys indexed by original
        /// position.
        /// </summary>
        internal class EnumerableSorterResults
        {
            public int[] Mapping
            {
                get;
                set;
            }

            public OperatorLambdaMetaData LambdaMetaData
            {
                get;
                set;
            }

            public object[] Keys
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One link of the sort-key chain, with the primary key at the head.
        /// </summary>
        internal abstract class EnumerableSorter<TElement>
        {
            internal readonly OperatorLambdaMetaData _lambdaMetaData;
            internal readonly EnumerableSorter<TElement> next;
            /// <summary>
            /// When this flag is set on the head, Sort produces no results; on a later link,
            /// GetMaxNumberOfSorters stops before that link, so no stage reaches it.
            /// </summary>
            internal bool exceptionHasBeenThrown = false;

            internal abstract void ComputeKeys(IWrapperWithPart<TElement>[] elements, int count, out bool throwException);

            internal abstract int CompareKeys(int index1, int index2, int numberOfSubSorters);

            internal EnumerableSorter(OperatorLambdaMetaData lambdaMetaData, EnumerableSorter<TElement> next)
            {
                _lambdaMetaData = lambdaMetaData;
                this.next = next;
            }

            /// <summary>
            /// Calls ComputeKeys, which reports a key failure through throwException. It then sorts
            /// once for each depth from 0 up to the last usable link and records each mapping
            /// through CreateEnumerableSorterResults for that depth.
            /// </summary>
            internal List<EnumerableSorterResults> Sort(IWrapperWithPart<TElement>[] elements, int count,
                out bool throwException)
            {
                ComputeKeys(elements, count, out throwException);
                var results = new List<EnumerableSorterResults>();
                if (!exceptionHasBeenThrown)
                {
                    for (int sorterDepth = 0; sorterDepth <= GetMaxNumberOfSorters(); sorterDepth++)
                    {
                        AuditLastLambdaMetaData(_lambdaMetaData);
                        var list = Sort(elements, count, sorterDepth);
                        results.Add(CreateEnumerableSorterResults(list, sorterDepth));
                    }
                }

                return results;
            }




            /// <summary>
            /// Counts the links after this one, stopping at the first link whose
            /// exceptionHasBeenThrown is set. Example: for the chain A→B→C with no failures it
            /// returns 2, so Sort runs depths 0, 1 and 2; if C had failed it would return 1.
            /// </summary>
            private int GetMaxNumberOfSorters()
            {
                int numberOfSorters = 0;
                EnumerableSorter<TElement> enumerableSorter = this;
                while (enumerableSorter.next != null)
                {
                    if (enumerableSorter.next.exceptionHasBeenThrown) break;
                    numberOfSorters++;
                    enumerableSorter = enumerableSorter.next;
                }

                return numberOfSorters;
            }

            /// <summary>
            /// Follows next innerSorterDepth times, so depth 0 is this sorter; the depth must not
            /// exceed the length of the chain.
            /// </summary>
            protected EnumerableSorter<TElement> GetEnumerableSorterByDepth(int innerSorterDepth)
            {
                int index = 0;
                EnumerableSorter<TElement> enumerableSorter = this;
                while (index < innerSorterDepth)
                {
                    index++;
                    enumerableSorter = enumerableSorter.next;
                }
                return enumerableSorter;
            }

            protected abstract EnumerableSorterResults CreateEnumerableSorterResults(int[] mapping, int innerSorterDepth);

            internal abstract EnumerableSorterResults CreateEnumerableSorterResults(int[] mapping);

            /// <summary>
            /// Sorts indices rather than elements: the map starts as 0..count-1 and CompareKeys
            /// reorders it at the given depth, leaving the elements array untouched. count must be
            /// at least 1, because with 0 QuickSort would read map at a negative index.
            /// </summary>
            internal int[] Sort(IWrapperWithPart<TElement>[] elements, int count, int numberOfSubSorters)
            {
                int[] map = new int[count];
                for (int index = 0; index < count; ++index)
                    map[index] = index;
                QuickSort(map, 0, count - 1, numberOfSubSorters);
                return map;
            }

            /// <summary>
            /// Partitions around the middle position, so with left 0 and right 4 the pivot is
            /// map[2]. Both scans stop on keys equal to the pivot, and the stopped pair is swapped.
            /// It recurses into the smaller side and loops on the larger one, which keeps the
            /// recursion depth logarithmic in count.
            /// </summary>
            private void QuickSort(int[] map, int left, int right, int numberOfSubSorters)
            {
                do
                {
                    int a = left;
                    int b = right;
                    int pivot = map[a + (b - a >> 1)];
                    do
                    {
                        // The index bounds keep both scans inside the array.
                        while (a < map.Length && CompareKeys(pivot, map[a], numberOfSubSorters) > 0)
                            ++a;
                        while (b >= 0 && CompareKeys(pivot, map[b], numberOfSubSorters) < 0)
                            --b;
                        if (a <= b)
                        {
                            if (a < b)
                            {
                                int swapped = map[a];
                                map[a] = map[b];
                                map[b] = swapped;
                            }
                            ++a;
                            --b;
                        }
                        else
                            break;
                    }
                    while (a <= b);
                    // Picks the smaller partition for recursion and narrows the loop to the other
                    // partition.
                    if (b - left <= right - a)
                    {
                        if (left < b)
                            this.QuickSort(map, left, b, numberOfSubSorters);
                        left = a;
                    }
                    else
                    {
                        if (a < right)
                            this.QuickSort(map, a, right, numberOfSubSorters);
                        right = b;
                    }
                }
                while (left < right);
            }
        }

        internal partial class EnumerableSorter<TElement, TKey> : EnumerableSorter<TElement>
        {
            /// <summary>
            /// Holds one key's selector, comparer and direction, plus the keys array that the
            /// sorter compares.
            /// </summary>
            internal Func<IWrapperWithPart<TElement>, TKey> keySelector;
            internal IComparer<TKey> comparer;
            internal bool descending;
            internal TKey[] keys;

            /// <summary>
            /// comparer is stored as given; OrderedEnumerable has already replaced a null comparer
            /// with the default one.
            /// </summary>
            internal EnumerableSorter(Func<IWrapperWithPart<TElement>, TKey> keySelector, IComparer<TKey> comparer, bool descending, OperatorLambdaMetaData lambdaMetaData, EnumerableSorter<TElement> next) : base(lambdaMetaData, next)
            {
                this.keySelector = keySelector;
                this.comparer = comparer;
                this.descending = descending;

            }
        }
    }
}
