/*
 * A dictionary of bounded size: when a new key would pass the capacity, the key used least
 * recently is dropped. Reading a key (TryGetValue) or writing it counts as a use.
 */
using System.Collections.Generic;

namespace DebuggerShared.Helpers.Caching
{
    public class LRUCache<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _nodes;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _usage = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LRUCache(int capacity) : this(capacity, EqualityComparer<TKey>.Default)
        {
        }

        public LRUCache(int capacity, IEqualityComparer<TKey> comparer)
        {
            _capacity = capacity;
            _nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(comparer);
        }

        public int Count => _nodes.Count;

        public TValue this[TKey key]
        {
            set { Add(key, value); }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (!_nodes.TryGetValue(key, out node))
            {
                value = default(TValue);
                return false;
            }
            _usage.Remove(node);
            _usage.AddFirst(node);
            value = node.Value.Value;
            return true;
        }

        /// <summary>
        /// Adds the key, or replaces its value when it is already cached.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            Remove(key);
            if (_nodes.Count >= _capacity && _usage.Last != null)
                Remove(_usage.Last.Value.Key);
            _nodes[key] = _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool Remove(TKey key)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (!_nodes.TryGetValue(key, out node)) return false;
            _usage.Remove(node);
            return _nodes.Remove(key);
        }

        public void Clear()
        {
            _nodes.Clear();
            _usage.Clear();
        }
    }
}
