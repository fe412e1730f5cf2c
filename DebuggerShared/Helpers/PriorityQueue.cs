/*
 * Keeps values in FIFO queues keyed by priority inside a SortedDictionary, so Dequeue takes the
 * oldest value of the lowest key. An emptied queue is removed so that IsEmpty stays accurate.
 */
using System.Collections.Generic;
using System.Linq;

namespace DebuggerShared.Helpers
{
	public class PriorityQueue<P, V>
	{
		private readonly SortedDictionary<P, Queue<V>> _queuesByPriority = new SortedDictionary<P, Queue<V>>();

		public void EnqueueWorkItem( P priority, V value )
		{
			Queue<V> q;
			if(!_queuesByPriority.TryGetValue( priority, out q ))
			{
				q = new Queue<V>();
				_queuesByPriority.Add( priority, q );
			}
			q.Enqueue( value );
		}

		public V Dequeue()
		{
			// First throws on an empty queue, so callers must check IsEmpty before calling.
			var pair = _queuesByPriority.First();
			var v = pair.Value.Dequeue();
			if(pair.Value.Count == 0)
			{
				_queuesByPriority.Remove( pair.Key );
			}
			return v;
		}

		public bool IsEmpty => !_queuesByPriority.Any();

		public List<V> GetAllItems()
		{
			return _queuesByPriority.Values.SelectMany( queue => queue ).ToList();
		}

		public void Clear()
		{
			_queuesByPriority.Clear();
		}

	}
}
