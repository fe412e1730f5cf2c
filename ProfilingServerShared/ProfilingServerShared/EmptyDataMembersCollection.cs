/*
 * Backs DataMembers for blank values with a list that enumerates nothing and reports a Count of 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ProfilingServerShared
{
    public class EmptyDataMembersCollection : IReadOnlyListBackPort<IDataValue>
    {
        public IEnumerator<IDataValue> GetEnumerator()
        {
            return Enumerable.Empty<IDataValue>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IDataValue this[int i]
        {
            // Any index, even one out of range, returns null rather than throwing.
            get { return null; }
        }

        public int Count
        {
            get { return 0; }
        }
    }
}
