/*
 * The enumerating half of IndexedWhereIterator: WhereIterator's steps, with the item's position
 * passed to the predicate.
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
		private sealed partial class IndexedWhereIterator<TSource>
		{
			[DebuggerHidden]
			void IDisposable.Dispose()
			{
				// The source enumerator is open only in state -3 (running) or 1 (suspended after a
				// yield), so other states have nothing to release.
				if (this.state == -3 || this.state == 1)
				{
					this.DisposeSourceEnumerator();
				}
			}

			bool IEnumerator.MoveNext()
			{
				try
				{
					switch (this.state)
					{
					case 0:
						// Setting -1 before setup means an exception during setup leaves the
						// iterator finished, so Dispose skips the release and a later MoveNext
						// returns false.
						this.state = -1;
						this.closure = new IndexedWhereClosure<TSource>();
						this.closure.predicate = this.predicate;
						this.closure.lambdaMetaData = this.lambdaMetaData;
						EnumerableWrapperExtensions.AuditOperationRepresentation(this.closure.lambdaMetaData, ExtensionRepresentationType.ConsumedWithResultsProduced, 1, OperationConnectionType.OneToZeroOrOne);
						this.wrapperPredicate = new Func<IWrapperWithPart<TSource>, int, bool>(this.closure.Evaluate);
						// Starts one below zero so the first checked increment gives the first
						// item position 0.
						this.index = -1;
						this.sourceEnumerator = this.source.Select(new Func<IWrapperWithPart<TSource>, IWrapperWithPart<TSource>>((IWrapperWithPart<TSource> w) => w.Wrap<TSource>())).GetEnumerator();
						this.state = -3;
						break;
					case 1:
						this.state = -3;
						this.sourceWrapper = null;
						this.wrapper = null;
						break;
					default:
						return false;
					}
					while (this.sourceEnumerator.MoveNext())
					{
						// The index counts every source item, rejected ones included, and is not
						// reset on resume; checked makes a count past int.MaxValue throw
						// OverflowException instead of going negative. Example: items a, b, c with
						// predicate i % 2 == 0 get positions 0, 1 and 2; a and c are yielded, b is
						// dropped.
						this.index = checked(this.index + 1);
						this.wrapper = this.sourceEnumerator.Current;
						this.sourceWrapper = this.wrapper.FirstSourceWrapper;
						EnumerableWrapperExtensions.AuditLastSourceWrapper(this.closure.lambdaMetaData, this.sourceWrapper);
						// The predicate sees the source wrapper's value and the position, and the
						// edge below starts from that source wrapper's node.
						if (this.wrapperPredicate((IWrapperWithPart<TSource>)this.sourceWrapper, this.index))
						{
							this.sourceWrapper.GetWrapperNode().AddRealTarget(this.wrapper, this.closure.lambdaMetaData, true);
							this.current = this.wrapper;
							this.state = 1;
							return true;
						}
						// A rejected item's fields are cleared here, so the next pass of the loop
						// starts with neither wrapper set.
						this.sourceWrapper.GetWrapperNode().AddFakeTarget(this.wrapper, this.closure.lambdaMetaData, false);
						this.sourceWrapper = null;
						this.wrapper = null;
					}
					// DisposeSourceEnumerator sets state -1, so any later MoveNext returns false.
					this.DisposeSourceEnumerator();
					this.sourceEnumerator = null;
					return false;
				}
				catch
				{
					((IDisposable)this).Dispose();
					// Dispose runs first so the source enumerator is released before the exception
					// leaves.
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
				IndexedWhereIterator<TSource> iterator;
				// Only an unused instance (state -2) on its creating thread is handed out itself;
				// any other call gets a new iterator in state 0, so each enumeration keeps its own
				// index and enumerator.
				if (this.state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					this.state = 0;
					iterator = this;
				}
				else
				{
					iterator = new IndexedWhereIterator<TSource>(0);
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
	}
}
