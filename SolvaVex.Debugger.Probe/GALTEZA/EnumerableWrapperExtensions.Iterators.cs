/*
 * Holds the sort key step, an item buffer and the lazy iterators behind join, grouped join, source
 * wrapping and filtering. Each of these passes wrapped items (IWrapperWithPart) along and records
 * in the flow graph what happened to each item. Every iterator is both the enumerable and its own
 * enumerator: public *Parameter fields hold the arguments, GetEnumerator copies them into private
 * fields, and MoveNext moves through a small integer state, doing setup and argument checks only
 * on its first call. An item that goes on gets a real edge from its source node, an item that
 * stops gets a fake edge, and an exception thrown by a selector becomes an exception edge or node.
 * Closure classes pair a user lambda with the operator's metadata so the recording happens inside
 * the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace GALTEZA
{
	public static partial class EnumerableWrapperExtensions
	{
		internal partial class EnumerableSorter<TElement, TKey> : EnumerableSorter<TElement>
		{
			/// <summary>
			/// Fills keys with one key per element, then lets the next sorter in the chain compute
			/// its own keys. An exception from a key selector is recorded in the flow graph and is
			/// not rethrown; the caller learns of it only through throwException.
			/// </summary>
			internal override void ComputeKeys(IWrapperWithPart<TElement>[] elements, int count, out bool throwException)
			{
				this.keys = new TKey[count];
				// Holds the element whose key is being computed. It is reset to null after each
				// successful key, so in the catch block it names the element that failed.
				IWrapperWithPart<TElement> currentElement = null;
				// Counts the keys computed so far. In the catch block, entries 0 to keysComputed-1 of keys
				// are the only valid ones.
				int keysComputed = 0;
				throwException = false;
				try
				{
					for (int i = 0; i < count; i++)
					{
						currentElement = elements[i];
						this.keys[i] = this.keySelector(elements[i]);
						keysComputed++;
						currentElement = null;
					}
					if (this.next != null)
					{
						this.next.ComputeKeys(elements, count, out throwException);
					}
					this.exceptionHasBeenThrown = false;
				}
				catch (Exception ex)
				{
					this.exceptionHasBeenThrown = true;
					throwException = true;
					// For the primary sort operators, each element that already has a key gets a
					// fake edge carrying that key. The failing element then gets the exception
					// edge. Example: count 5 and the selector throws on index 2; keysComputed is 2, so
					// elements 0 and 1 get fake edges tagged with keys[0] and keys[1], and element
					// 2 gets the exception edge.
					if (this._lambdaMetaData.OperatorName == "OrderBy" || this._lambdaMetaData.OperatorName == "OrderByDescending")
					{
						for (int j = 0; j < keysComputed; j++)
						{
							FlowNode wrapperNode = elements[j].GetWrapperNode();
							if (wrapperNode != null)
							{
								TKey tag = this.keys[j];
								IWrapperWithPart<TElement> target = EnumerableWrapperExtensions.Wrap<TElement>(elements[j]);
								wrapperNode.AddFakeTarget(target, this._lambdaMetaData, tag);
							}
						}
						EnumerableWrapperExtensions.AddExceptionEdge(currentElement, this._lambdaMetaData, ex);
					}
					else
					{
						// Other operators, which reach this point when they are secondary sorters,
						// record the exception as a standalone node and add no per-element edges.
						EnumerableWrapperExtensions.AddExceptionNode(ex.CreateNewExceptionWrapper(), this._lambdaMetaData);
					}
				}
			}

			/// <summary>
			/// Compares two elements by their stored keys. A tie goes to the next sorter while
			/// numberOfSubSorters allows it, and ends with index1 - index2, which keeps the sort
			/// stable.
			/// </summary>
			internal override int CompareKeys(int index1, int index2, int numberOfSubSorters)
			{
				int comparison = this.comparer.Compare(this.keys[index1], this.keys[index2]);
				if (comparison == 0)
				{
					if (this.next == null || numberOfSubSorters == 0)
					{
						// This tie break is never negated for descending order, so equal elements
						// always keep their input order. Example: index1 4 and index2 2 give 2, so
						// the element at index 2 stays first.
						return index1 - index2;
					}
					return this.next.CompareKeys(index1, index2, numberOfSubSorters - 1);
				}
				// Only a non-zero primary comparison is flipped for descending order. A result
				// that came from the next sorter already carries that sorter's own direction.
				if (!this.descending)
				{
					return comparison;
				}
				return -comparison;
			}

			/// <summary>
			/// Passes the mapping to the sorter found at the given depth, so the results carry that
			/// sorter's metadata and keys rather than this one's.
			/// </summary>
			protected override EnumerableSorterResults CreateEnumerableSorterResults(int[] mapping, int innerSorterDepth)
			{
				return GetEnumerableSorterByDepth(innerSorterDepth).CreateEnumerableSorterResults(mapping);
			}

			/// <summary>
			/// Packages the sorted index mapping with this sorter's metadata and its keys, boxed
			/// into an object array. It assumes ComputeKeys has already filled keys.
			/// </summary>
			internal override EnumerableSorterResults CreateEnumerableSorterResults(int[] mapping)
			{
				return new EnumerableSorterResults
				{
					Mapping = mapping,
					LambdaMetaData = this._lambdaMetaData,
					Keys = this.keys.Cast<object>().ToArray()
				};
			}
		}

		/// <summary>
		/// Copies a sequence of wrappers into an array. items may be longer than count, and items
		/// is null when the source is empty.
		/// </summary>
		private struct Buffer<TElement>
		{
			internal IWrapperWithPart<TElement>[] items;

			internal int count;

			internal Buffer(IEnumerable<IWrapperWithPart<TElement>> source)
			{
				IWrapperWithPart<TElement>[] array = null;
				int itemCount = 0;
				// An ICollection is copied in one call at its reported size. Any other source is
				// read one item at a time into a growing array.
				ICollection<IWrapperWithPart<TElement>> collection = source as ICollection<IWrapperWithPart<TElement>>;
				if (collection != null)
				{
					itemCount = collection.Count;
					if (itemCount > 0)
					{
						array = new IWrapperWithPart<TElement>[itemCount];
						collection.CopyTo(array, 0);
					}
				}
				else
				{
					foreach (IWrapperWithPart<TElement> wrapperWithPart in source)
					{
						if (array == null)
						{
							// The array starts at 4 slots and doubles each time it is full.
							// Example: 5 items give arrays of 4 and then 8, with count 5. checked
							// makes a doubling that overflows throw OverflowException instead of
							// wrapping.
							array = new IWrapperWithPart<TElement>[4];
						}
						else if (array.Length == itemCount)
						{
							IWrapperWithPart<TElement>[] largerArray = new IWrapperWithPart<TElement>[checked(itemCount * 2)];
							Array.Copy(array, 0, largerArray, 0, itemCount);
							array = largerArray;
						}
						array[itemCount] = wrapperWithPart;
						itemCount++;
					}
				}
				this.items = array;
				this.count = itemCount;
			}

			/// <summary>
			/// Returns exactly count elements.
			/// </summary>
			internal IWrapperWithPart<TElement>[] ToArray()
			{
				if (this.count == 0)
				{
					// count 0 may mean items is null, so a new empty array is returned instead of
					// touching items.
					return new IWrapperWithPart<TElement>[0];
				}
				if (this.items.Length == this.count)
				{
					// When the array is exactly full, the internal array itself is returned
					// without copying, so the caller and the buffer share it.
					return this.items;
				}
				IWrapperWithPart<TElement>[] array = new IWrapperWithPart<TElement>[this.count];
				Array.Copy(this.items, 0, array, 0, this.count);
				return array;
			}
		}

		/// <summary>
		/// Holds the join's result selector and metadata so that CreateResult can be used as a
		/// delegate over wrapped pairs.
		/// </summary>
		private sealed class JoinClosure<TOuter, TInner, TKey, TResult>
		{
			public Func<TOuter, TInner, TResult> resultSelector;

			public OperatorLambdaMetaData lambdaMetaData;

			/// <summary>
			/// Runs the result selector on the unwrapped outer and inner values and wraps the
			/// result, linked to the outer wrapper. It then adds a real edge from the outer item's
			/// node, tagged with the outer key, and annotates that edge with the inner item's key
			/// and the result value. The outer Tag must already hold its key; MoveNext sets it
			/// before calling this.
			/// </summary>
			internal IWrapperWithPart<TResult> CreateResult(IWrapperWithPart<TOuter> wOuter, IWrapperWithPart<TInner> wInner)
			{
				FlowNode wrapperNode = wOuter.GetWrapperNode();
				TResult part = this.resultSelector(wOuter.Part, wInner.Part);
				IWrapperWithPart<TResult> wrapperWithPart = EnumerableWrapperExtensions.Wrap(part, wOuter);
				FlowEdge flowEdge = wrapperNode.AddRealTarget(wrapperWithPart, this.lambdaMetaData, wOuter.Tag);
				flowEdge.AddAnnotation(wInner.Tag);
				flowEdge.AddAnnotation(part);
				return wrapperWithPart;
			}
		}

		/// <summary>
		/// Lazy inner join. It builds a lookup of the inner sequence once, then for each outer item
		/// yields one result per matching inner element. An outer item with no match is marked with
		/// a fake edge.
		/// </summary>
		private sealed class JoinIterator<TOuter, TInner, TKey, TResult> : IEnumerable<IWrapperWithPart<TResult>>, IEnumerable, IEnumerator<IWrapperWithPart<TResult>>, IDisposable, IEnumerator
		{
			/// <summary>
			/// 0 means not started, -3 means running with the outer enumerator open, 1 means
			/// suspended after a yield, and -1 means finished or disposed. GetEnumerator also
			/// accepts -2 as a state it can reuse.
			/// </summary>
			private int state;

			private IWrapperWithPart<TResult> current;

			/// <summary>
			/// Lets GetEnumerator hand out this same instance only on the thread that created it.
			/// </summary>
			private int initialThreadId;

			private Func<TOuter, TInner, TResult> resultSelector;

			/// <summary>
			/// The public *Parameter fields are the arguments as supplied. GetEnumerator copies
			/// them into the private fields of each enumerator, so every enumeration starts from
			/// the same inputs.
			/// </summary>
			public Func<TOuter, TInner, TResult> resultSelectorParameter;

			private OperatorLambdaMetaData lambdaMetaData;

			public OperatorLambdaMetaData lambdaMetaDataParameter;

			private IEnumerable<IWrapperWithPart<TOuter>> outer;

			public IEnumerable<IWrapperWithPart<TOuter>> outerParameter;

			private IEnumerable<TInner> inner;

			public IEnumerable<TInner> innerParameter;

			private Func<TOuter, TKey> outerKeySelector;

			public Func<TOuter, TKey> outerKeySelectorParameter;

			private Func<TInner, TKey> innerKeySelector;

			public Func<TInner, TKey> innerKeySelectorParameter;

			private IEqualityComparer<TKey> comparer;

			public IEqualityComparer<TKey> comparerParameter;

			private LookupWrapper<TKey, TInner> lookup;

			private LookupWrapper<TKey, TInner>.Grouping grouping;

			/// <summary>
			/// Maps each inner element to its key, as produced while the lookup is built. It is
			/// used to tag each inner wrapper before it is passed to the result selector.
			/// </summary>
			private Dictionary<TInner, TKey> innerKeys;

			private Func<IWrapperWithPart<TOuter>, IWrapperWithPart<TInner>, IWrapperWithPart<TResult>> resultWrapperSelector;

			private IWrapperWithPart<TOuter> outerWrapper;

			/// <summary>
			/// Position inside the current grouping. It is incremented on resume in case 1, so each
			/// MoveNext yields the next match.
			/// </summary>
			private int groupingIndex;

			private JoinClosure<TOuter, TInner, TKey, TResult> closure;

			private TKey outerKey;

			private IEnumerator<IWrapperWithPart<TOuter>> outerEnumerator;

			[DebuggerHidden]
			public JoinIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
			}

			/// <summary>
			/// The outer enumerator is live only in state -3 or 1, so only those states release it.
			/// </summary>
			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				if (this.state == -3 || this.state == 1)
				{
					try
					{
					}
					finally
					{
						this.DisposeOuterEnumerator();
					}
				}
			}

			bool IEnumerator.MoveNext()
			{
				try
				{
					switch (this.state)
					{
					// Arguments are checked here, on the first MoveNext, not when the iterator is
					// created, so a null argument surfaces only when enumeration begins.
					case 0:
						{
							this.state = -1;
							this.closure = new JoinClosure<TOuter, TInner, TKey, TResult>();
							this.closure.resultSelector = this.resultSelector;
							this.closure.lambdaMetaData = this.lambdaMetaData;
							if (this.outer == null)
							{
								throw Error.ArgumentNull("outer");
							}
							if (this.inner == null)
							{
								throw Error.ArgumentNull("inner");
							}
							if (this.outerKeySelector == null)
							{
								throw Error.ArgumentNull("outerKeySelector");
							}
							if (this.innerKeySelector == null)
							{
								throw Error.ArgumentNull("innerKeySelector");
							}
							if (this.closure.resultSelector == null)
							{
								throw Error.ArgumentNull("resultSelector");
							}
							// Wraps the inner items lazily. CreateForJoin then enumerates them
							// once to build the lookup, before any outer item is read.
							IEnumerable<IWrapperWithPart<TInner>> source = this.inner.Select(new Func<TInner, IWrapperWithPart<TInner>>((TInner i) => i.Wrap()));
							this.resultWrapperSelector = new Func<IWrapperWithPart<TOuter>, IWrapperWithPart<TInner>, IWrapperWithPart<TResult>>(this.closure.CreateResult);
							this.innerKeys = null;
							this.lookup = LookupWrapper<TKey, TInner>.CreateForJoin(source, this.innerKeySelector, this.comparer, this.closure.lambdaMetaData, out this.innerKeys);
							this.outerEnumerator = this.outer.GetEnumerator();
							this.state = -3;
							break;
						}
					case 1:
						this.state = -3;
						this.groupingIndex++;
						break;
					default:
						return false;
					}
					// Yields the rest of the current grouping. When it is used up, the loop takes
					// the next outer item, computes and tags its key, and looks up its grouping;
					// it ends when the outer sequence ends.
					while (true)
					{
						if (this.grouping != null)
						{
							if (this.groupingIndex < this.grouping.count)
							{
								TInner innerElement = this.grouping.elements[this.groupingIndex];
								IWrapperWithPart<TInner> innerWrapper = innerElement.Wrap<TInner>();
								// Each inner element gets a new wrapper per match. It is tagged
								// with its key when the dictionary has one, and CreateResult puts
								// that tag on the edge.
								if (this.innerKeys != null && this.innerKeys.ContainsKey(innerElement))
								{
									innerWrapper.Tag = this.innerKeys[innerElement];
								}
								this.current = this.resultWrapperSelector(this.outerWrapper, innerWrapper);
								this.state = 1;
								return true;
							}
							this.outerKey = default(TKey);
							this.grouping = null;
							this.outerWrapper = null;
						}
						if (!this.outerEnumerator.MoveNext())
						{
							break;
						}
						this.outerWrapper = this.outerEnumerator.Current;
						this.outerKey = this.outerKeySelector(this.outerWrapper.Part);
						this.outerWrapper.Tag = this.outerKey;
						this.grouping = this.lookup.GetGrouping(this.outerKey, false);
						// Example: outer {a, b}, where a matches x1 and x2 and b matches nothing.
						// The iterator yields (a, x1) and (a, x2), then gives b a fake edge to an
						// empty wrapper tagged with b's key, then ends.
						if (this.grouping == null)
						{
							this.outerWrapper.GetWrapperNode().AddFakeTarget(new ConcreteWrapper<object>(null), this.closure.lambdaMetaData, this.outerKey);
							this.outerKey = default(TKey);
							this.outerWrapper = null;
						}
						else
						{
							this.groupingIndex = 0;
						}
					}
					// DisposeOuterEnumerator sets state -1, so any later MoveNext returns false.
					this.DisposeOuterEnumerator();
					this.outerEnumerator = null;
					return false;
				}
				catch
				{
					((IDisposable)this).Dispose();
					// Releases the outer enumerator before rethrowing, so a throwing selector or
					// source does not leave it open.
					throw;
				}
			}

			/// <summary>
			/// Sets state to -1 before disposing, so Dispose and MoveNext see the iterator as
			/// finished even if the dispose call throws.
			/// </summary>
			private void DisposeOuterEnumerator()
			{
				this.state = -1;
				if (this.outerEnumerator != null)
				{
					this.outerEnumerator.Dispose();
				}
			}

			IWrapperWithPart<TResult> IEnumerator<IWrapperWithPart<TResult>>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			/// <summary>
			/// Reuses this instance when it is still unused (state -2) and on its creating thread.
			/// Otherwise it returns a new enumerator in state 0. Either way, the arguments are
			/// copied in from the *Parameter fields.
			/// </summary>
			[DebuggerHidden]
			IEnumerator<IWrapperWithPart<TResult>> IEnumerable<IWrapperWithPart<TResult>>.GetEnumerator()
			{
				JoinIterator<TOuter, TInner, TKey, TResult> iterator;
				if (this.state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					this.state = 0;
					iterator = this;
				}
				else
				{
					iterator = new JoinIterator<TOuter, TInner, TKey, TResult>(0);
				}
				iterator.outer = this.outerParameter;
				iterator.inner = this.innerParameter;
				iterator.outerKeySelector = this.outerKeySelectorParameter;
				iterator.innerKeySelector = this.innerKeySelectorParameter;
				iterator.resultSelector = this.resultSelectorParameter;
				iterator.comparer = this.comparerParameter;
				iterator.lambdaMetaData = this.lambdaMetaDataParameter;
				return iterator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<IWrapperWithPart<TResult>>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Lazy grouped join. It yields exactly one result per outer item, built from the outer
		/// value and the inner elements whose key matches. It records one real edge per outer item.
		/// </summary>
		private sealed class GroupJoinIterator<TOuter, TInner, TKey, TResult> : IEnumerable<IWrapperWithPart<TResult>>, IEnumerable, IEnumerator<IWrapperWithPart<TResult>>, IDisposable, IEnumerator
		{
			private int state;

			private IWrapperWithPart<TResult> current;

			private int initialThreadId;

			private Func<TOuter, IEnumerable<TInner>, TResult> resultSelector;

			public Func<TOuter, IEnumerable<TInner>, TResult> resultSelectorParameter;

			private OperatorLambdaMetaData lambdaMetaData;

			public OperatorLambdaMetaData lambdaMetaDataParameter;

			private IEnumerable<IWrapperWithPart<TOuter>> outer;

			public IEnumerable<IWrapperWithPart<TOuter>> outerParameter;

			private IEnumerable<TInner> inner;

			public IEnumerable<TInner> innerParameter;

			private Func<TOuter, TKey> outerKeySelector;

			public Func<TOuter, TKey> outerKeySelectorParameter;

			private Func<TInner, TKey> innerKeySelector;

			public Func<TInner, TKey> innerKeySelectorParameter;

			private IEqualityComparer<TKey> comparer;

			public IEqualityComparer<TKey> comparerParameter;

			private LookupWrapper<TKey, TInner> lookup;

			private Func<IWrapperWithPart<TOuter>, IEnumerable<TInner>, IWrapperWithPart<TResult>> resultWrapperSelector;

			private IEnumerator<IWrapperWithPart<TOuter>> outerEnumerator;

			[DebuggerHidden]
			public GroupJoinIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				if (this.state == -3 || this.state == 1)
				{
					try
					{
					}
					finally
					{
						this.DisposeOuterEnumerator();
					}
				}
			}

			bool IEnumerator.MoveNext()
			{
				try
				{
					switch (this.state)
					{
					case 0:
						{
							this.state = -1;
							// Copied into locals so the lambda below captures these values instead
							// of this instance's fields.
							Func<TOuter, IEnumerable<TInner>, TResult> resultSelector = this.resultSelector;
							OperatorLambdaMetaData lambdaMetaData = this.lambdaMetaData;
							if (this.outer == null)
							{
								throw Error.ArgumentNull("outer");
							}
							if (this.inner == null)
							{
								throw Error.ArgumentNull("inner");
							}
							if (this.outerKeySelector == null)
							{
								throw Error.ArgumentNull("outerKeySelector");
							}
							if (this.innerKeySelector == null)
							{
								throw Error.ArgumentNull("innerKeySelector");
							}
							if (resultSelector == null)
							{
								throw Error.ArgumentNull("resultSelector");
							}
							IEnumerable<IWrapperWithPart<TInner>> source = this.inner.Select(new Func<TInner, IWrapperWithPart<TInner>>((TInner i) => i.Wrap()));
							// Runs the result selector on the outer value and the matched inner
							// elements, wraps the result linked to the outer wrapper, and adds a
							// real edge from the outer node. The edge is tagged with the outer key
							// and annotated with the key and the result.
							this.resultWrapperSelector = new Func<IWrapperWithPart<TOuter>, IEnumerable<TInner>, IWrapperWithPart<TResult>>((IWrapperWithPart<TOuter> wOuter, IEnumerable<TInner> collection) => {
								FlowNode wrapperNode = wOuter.GetWrapperNode();
								TResult part = resultSelector(wOuter.Part, collection);
								IWrapperWithPart<TResult> wrapperWithPart = EnumerableWrapperExtensions.Wrap(part, wOuter);
								FlowEdge flowEdge = wrapperNode.AddRealTarget(wrapperWithPart, lambdaMetaData, wOuter.Tag);
								flowEdge.AddAnnotation(wOuter.Tag);
								flowEdge.AddAnnotation(part);
								return wrapperWithPart;
							});
							Dictionary<TInner, TKey> innerKeys = null;
							// The lookup is built from the whole inner sequence before the first
							// outer item is read.
							this.lookup = LookupWrapper<TKey, TInner>.CreateForJoin(source, this.innerKeySelector, this.comparer, lambdaMetaData, out innerKeys);
							this.outerEnumerator = this.outer.GetEnumerator();
							this.state = -3;
							break;
						}
					case 1:
						this.state = -3;
						break;
					default:
						return false;
					}
					// Each call consumes one outer item and yields one result, so resuming from
					// state 1 needs no further position.
					if (!this.outerEnumerator.MoveNext())
					{
						this.DisposeOuterEnumerator();
						this.outerEnumerator = null;
						return false;
					}
					IWrapperWithPart<TOuter> outerWrapper = this.outerEnumerator.Current;
					TKey outerKey = this.outerKeySelector(outerWrapper.Part);
					// The key is stored on the outer wrapper before the selector runs, because the
					// lambda reads it back through Tag for the edge.
					outerWrapper.Tag = outerKey;
					// The inner elements matched by this key are passed as the group; the outer
					// item gets a result whatever this group holds.
					IEnumerable<TInner> matchingInners = this.lookup[outerKey];
					this.current = this.resultWrapperSelector(outerWrapper, matchingInners);
					this.state = 1;
					return true;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			private void DisposeOuterEnumerator()
			{
				this.state = -1;
				if (this.outerEnumerator != null)
				{
					this.outerEnumerator.Dispose();
				}
			}

			IWrapperWithPart<TResult> IEnumerator<IWrapperWithPart<TResult>>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			IEnumerator<IWrapperWithPart<TResult>> IEnumerable<IWrapperWithPart<TResult>>.GetEnumerator()
			{
				GroupJoinIterator<TOuter, TInner, TKey, TResult> iterator;
				if (this.state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					this.state = 0;
					iterator = this;
				}
				else
				{
					iterator = new GroupJoinIterator<TOuter, TInner, TKey, TResult>(0);
				}
				iterator.outer = this.outerParameter;
				iterator.inner = this.innerParameter;
				iterator.outerKeySelector = this.outerKeySelectorParameter;
				iterator.innerKeySelector = this.innerKeySelectorParameter;
				iterator.resultSelector = this.resultSelectorParameter;
				iterator.comparer = this.comparerParameter;
				iterator.lambdaMetaData = this.lambdaMetaDataParameter;
				return iterator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<IWrapperWithPart<TResult>>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Starts a traced query. It wraps each raw source item, adds a graph node for it, and
		/// yields it, so that later operators have nodes to draw edges from.
		/// </summary>
		private sealed class WrapSourceIterator<TSource> : IEnumerable<IWrapperWithPart<TSource>>, IEnumerable, IEnumerator<IWrapperWithPart<TSource>>, IDisposable, IEnumerator
		{
			private int state;

			private IWrapperWithPart<TSource> current;

			private int initialThreadId;

			private OperatorLambdaMetaData lambdaMetaData;

			public OperatorLambdaMetaData lambdaMetaDataParameter;

			private IEnumerable<TSource> source;

			public IEnumerable<TSource> sourceParameter;

			private IEnumerator<TSource> sourceEnumerator;

			[DebuggerHidden]
			public WrapSourceIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				if (this.state == -3 || this.state == 1)
				{
					try
					{
					}
					finally
					{
						this.DisposeSourceEnumerator();
					}
				}
			}

			bool IEnumerator.MoveNext()
			{
				try
				{
					switch (this.state)
					{
					case 0:
						this.state = -1;
						// The operation is audited once, when enumeration starts, and not per
						// item.
						EnumerableWrapperExtensions.AuditOperationRepresentation(this.lambdaMetaData, ExtensionRepresentationType.Consumed, 0, OperationConnectionType.None);
						// A null source is treated as empty. The source passes through
						// ToSafeEnumerable with this operator's metadata before it is read.
						this.sourceEnumerator = EnumerableWrapperExtensions.ToSafeEnumerable(this.source ?? Enumerable.Empty<TSource>(), this.lambdaMetaData).GetEnumerator();
						this.state = -3;
						break;
					case 1:
						this.state = -3;
						break;
					default:
						return false;
					}
					if (!this.sourceEnumerator.MoveNext())
					{
						this.DisposeSourceEnumerator();
						this.sourceEnumerator = null;
						return false;
					}
					// Each item gets its own wrapper and node. It is also recorded as the
					// operator's last source wrapper, so the most recent item is known if a later
					// step fails.
					IWrapperWithPart<TSource> wrapperWithPart = this.sourceEnumerator.Current.Wrap<TSource>();
					EnumerableWrapperExtensions.AddNode(wrapperWithPart, this.lambdaMetaData, true);
					EnumerableWrapperExtensions.AuditLastSourceWrapper(this.lambdaMetaData, wrapperWithPart);
					this.current = wrapperWithPart;
					this.state = 1;
					return true;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			private void DisposeSourceEnumerator()
			{
				this.state = -1;
				if (this.sourceEnumerator != null)
				{
					this.sourceEnumerator.Dispose();
				}
			}

			IWrapperWithPart<TSource> IEnumerator<IWrapperWithPart<TSource>>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			IEnumerator<IWrapperWithPart<TSource>> IEnumerable<IWrapperWithPart<TSource>>.GetEnumerator()
			{
				WrapSourceIterator<TSource> iterator;
				if (this.state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					this.state = 0;
					iterator = this;
				}
				else
				{
					iterator = new WrapSourceIterator<TSource>(0);
				}
				iterator.source = this.sourceParameter;
				iterator.lambdaMetaData = this.lambdaMetaDataParameter;
				return iterator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<IWrapperWithPart<TSource>>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Holds the predicate and metadata so that Evaluate can be used as a delegate over
		/// wrappers.
		/// </summary>
		private sealed class WhereClosure<TSource>
		{
			public Func<TSource, bool> predicate;

			public OperatorLambdaMetaData lambdaMetaData;

			/// <summary>
			/// Tests the unwrapped value. If the predicate throws, an exception edge is added from
			/// the wrapper and the exception is rethrown as HandledOperatorWrapperException, so the
			/// failure is recorded only once.
			/// </summary>
			internal bool Evaluate(IWrapperWithPart<TSource> wrapper)
			{
				try
				{
					return this.predicate(wrapper.Part);
				}
				catch (Exception ex)
				{
					EnumerableWrapperExtensions.AddExceptionEdge(wrapper, this.lambdaMetaData, ex);
					throw new HandledOperatorWrapperException(ex);
				}
			}
		}

		/// <summary>
		/// Lazy filter. Each incoming item is rewrapped; a passing item gets a real edge tagged
		/// true and is yielded, and a failing item gets a fake edge tagged false and is dropped.
		/// </summary>
		private sealed class WhereIterator<TSource> : IEnumerable<IWrapperWithPart<TSource>>, IEnumerable, IEnumerator<IWrapperWithPart<TSource>>, IDisposable, IEnumerator
		{
			private int state;

			private IWrapperWithPart<TSource> current;

			private int initialThreadId;

			private Func<TSource, bool> predicate;

			public Func<TSource, bool> predicateParameter;

			private OperatorLambdaMetaData lambdaMetaData;

			public OperatorLambdaMetaData lambdaMetaDataParameter;

			private IEnumerable<IWrapperWithPart<TSource>> source;

			public IEnumerable<IWrapperWithPart<TSource>> sourceParameter;

			private WhereClosure<TSource> closure;

			private Func<IWrapperWithPart<TSource>, bool> wrapperPredicate;

			/// <summary>
			/// The wrapper the predicate is tested on and the edges start from, reached through
			/// FirstSourceWrapper of the new wrapper.
			/// </summary>
			private IWrapper sourceWrapper;

			private IWrapperWithPart<TSource> wrapper;

			private IEnumerator<IWrapperWithPart<TSource>> sourceEnumerator;

			[DebuggerHidden]
			public WhereIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
			}

			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				if (this.state == -3 || this.state == 1)
				{
					try
					{
					}
					finally
					{
						this.DisposeSourceEnumerator();
					}
				}
			}

			bool IEnumerator.MoveNext()
			{
				try
				{
					switch (this.state)
					{
					case 0:
						this.state = -1;
						this.closure = new WhereClosure<TSource>();
						this.closure.predicate = this.predicate;
						this.closure.lambdaMetaData = this.lambdaMetaData;
						// Audited as consuming items and producing results, one to zero or one per
						// item.
						EnumerableWrapperExtensions.AuditOperationRepresentation(this.closure.lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne);
						this.wrapperPredicate = new Func<IWrapperWithPart<TSource>, bool>(this.closure.Evaluate);
						// Select gives each incoming item a new wrapper, so the yielded item is a
						// separate graph node from its source.
						this.sourceEnumerator = this.source.Select(new Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>>((IWrapperWithPart<TSource> w) => w.Wrap<TSource>())).GetEnumerator();
						this.state = -3;
						break;
					case 1:
						this.state = -3;
						// Clears the item yielded last time before the loop takes the next one.
						this.sourceWrapper = null;
						this.wrapper = null;
						break;
					default:
						return false;
					}
					while (this.sourceEnumerator.MoveNext())
					{
						this.wrapper = this.sourceEnumerator.Current;
						this.sourceWrapper = this.wrapper.FirstSourceWrapper;
						EnumerableWrapperExtensions.AuditLastSourceWrapper(this.closure.lambdaMetaData, this.sourceWrapper);
						// The cast assumes FirstSourceWrapper returns an
						// IWrapperWithPart<TSource>; an exception from the predicate leaves
						// through Evaluate already recorded.
						if (this.wrapperPredicate((IWrapperWithPart<TSource>)this.sourceWrapper))
						{
							this.sourceWrapper.GetWrapperNode().AddRealTarget(this.wrapper, this.closure.lambdaMetaData, true);
							this.current = this.wrapper;
							this.state = 1;
							return true;
						}
						this.sourceWrapper.GetWrapperNode().AddFakeTarget(this.wrapper, this.closure.lambdaMetaData, false);
						this.sourceWrapper = null;
						this.wrapper = null;
					}
					this.DisposeSourceEnumerator();
					this.sourceEnumerator = null;
					return false;
				}
				catch
				{
					((IDisposable)this).Dispose();
					throw;
				}
			}

			private void DisposeSourceEnumerator()
			{
				this.state = -1;
				if (this.sourceEnumerator != null)
				{
					this.sourceEnumerator.Dispose();
				}
			}

			IWrapperWithPart<TSource> IEnumerator<IWrapperWithPart<TSource>>.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}

			object IEnumerator.Current
			{
				[DebuggerHidden]
				get
				{
					return this.current;
				}
			}

			[DebuggerHidden]
			IEnumerator<IWrapperWithPart<TSource>> IEnumerable<IWrapperWithPart<TSource>>.GetEnumerator()
			{
				WhereIterator<TSource> iterator;
				if (this.state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					this.state = 0;
					iterator = this;
				}
				else
				{
					iterator = new WhereIterator<TSource>(0);
				}
				iterator.source = this.sourceParameter;
				iterator.predicate = this.predicateParameter;
				iterator.lambdaMetaData = this.lambdaMetaDataParameter;
				return iterator;
			}

			[DebuggerHidden]
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<IWrapperWithPart<TSource>>)this).GetEnumerator();
			}
		}

		/// <summary>
		/// Same as WhereClosure, but it also passes the item's position to the predicate.
		/// </summary>
		private sealed class IndexedWhereClosure<TSource>
		{
			public Func<TSource, int, bool> predicate;

			public OperatorLambdaMetaData lambdaMetaData;

			/// <summary>
			/// Tests the unwrapped value at position i. A throwing predicate gets an exception edge
			/// and is rethrown as HandledOperatorWrapperException.
			/// </summary>
			internal bool Evaluate(IWrapperWithPart<TSource> wrapper, int i)
			{
				try
				{
					return this.predicate(wrapper.Part, i);
				}
				catch (Exception ex)
				{
					EnumerableWrapperExtensions.AddExceptionEdge(wrapper, this.lambdaMetaData, ex);
					throw new HandledOperatorWrapperException(ex);
				}
			}
		}

		private sealed partial class IndexedWhereIterator<TSource> : IEnumerable<IWrapperWithPart<TSource>>, IEnumerable, IEnumerator<IWrapperWithPart<TSource>>, IDisposable, IEnumerator
		{
			private int state;

			private IWrapperWithPart<TSource> current;

			private int initialThreadId;

			private Func<TSource, int, bool> predicate;

			public Func<TSource, int, bool> predicateParameter;

			private OperatorLambdaMetaData lambdaMetaData;

			public OperatorLambdaMetaData lambdaMetaDataParameter;

			private IEnumerable<IWrapperWithPart<TSource>> source;

			public IEnumerable<IWrapperWithPart<TSource>> sourceParameter;

			/// <summary>
			/// Position of the current item in the source, passed to the predicate as its second
			/// argument.
			/// </summary>
			private int index;

			private IndexedWhereClosure<TSource> closure;

			/// <summary>
			/// Bound to IndexedWhereClosure.Evaluate, so exceptions from the predicate are recorded
			/// before they leave it.
			/// </summary>
			private Func<IWrapperWithPart<TSource>, int, bool> wrapperPredicate;

			private IWrapper sourceWrapper;

			private IWrapperWithPart<TSource> wrapper;

			private IEnumerator<IWrapperWithPart<TSource>> sourceEnumerator;

			/// <summary>
			/// Stores the starting state and the creating thread; GetEnumerator reuses an instance
			/// in state -2 only on this thread.
			/// </summary>
			[DebuggerHidden]
			public IndexedWhereIterator(int state)
			{
				this.state = state;
				this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
			}
		}
	}
}
