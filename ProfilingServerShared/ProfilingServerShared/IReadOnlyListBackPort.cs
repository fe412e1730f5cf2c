/*
 * Defines a minimal read-only list contract: enumeration plus indexed access and a count.
 */
using System.Collections.Generic;

namespace ProfilingServerShared
{
    public interface IReadOnlyListBackPort<T> : System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable
    {
        T this[int i] { get; }

        int Count { get; }
    }
}
