using System;
using System.Collections.Generic;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Keeps up to maxPooledObjects returned objects for reuse; hands out a new one from the factory
    /// when none is kept.
    /// </summary>
    public class ObjectPool<T>
    {
        private readonly Func<T> _factory;
        private readonly int _maxPooledObjects;
        private readonly Stack<T> _pooled = new Stack<T>();

        public ObjectPool(Func<T> factory, int maxPooledObjects)
        {
            _factory = factory;
            _maxPooledObjects = maxPooledObjects;
        }

        public T GetObject()
        {
            return _pooled.Count > 0 ? _pooled.Pop() : _factory();
        }

        public void PutObject(T item)
        {
            if (_pooled.Count < _maxPooledObjects)
            {
                _pooled.Push(item);
            }
        }
    }
}
