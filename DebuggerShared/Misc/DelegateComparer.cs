/*
 * Wraps a two-argument predicate as an IEqualityComparer so LINQ and collections can compare
 * values with it; every value gets the same hash code, so equality rests on the predicate alone.
 */
using System;
using System.Collections.Generic;
namespace DebuggerShared.Misc
{
    internal class DelegateComparer<T> : System.Collections.Generic.IEqualityComparer<T>
    {
        private readonly System.Func<T, T, bool> _comparer;

        public DelegateComparer(System.Func<T, T, bool> comparer)
        {
            if (comparer == null)
            {
                throw new System.ArgumentNullException("comparer");
            }

            _comparer = comparer;
        }
        public bool Equals(T x, T y)
        {
            return _comparer(x, y);
        }

        public int GetHashCode(T obj)
        {
            return 0;
        }
    }
}
