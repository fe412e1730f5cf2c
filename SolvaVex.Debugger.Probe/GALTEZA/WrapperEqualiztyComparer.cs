/*
 * Compares wrappers by the items they hold rather than by wrapper identity. It uses the supplied
 * comparer when there is one and plain object equality otherwise.
 */
using System.Collections.Generic;

namespace GALTEZA
{
    public class WrapperEqualiztyComparer<TPart> : IEqualityComparer<IWrapperWithPart<TPart>>
    {
        private readonly IEqualityComparer<TPart> _comparer;

        public WrapperEqualiztyComparer()
        {
        }

        public WrapperEqualiztyComparer(IEqualityComparer<TPart> comparer)
        {
            _comparer = comparer;
        }

        public bool Equals(IWrapperWithPart<TPart> x, IWrapperWithPart<TPart> y)
        {
            if (_comparer == null)
            {
                // Static object.Equals counts two null items as equal.
                return Equals(x.Part, y.Part);
            }

            return _comparer.Equals(x.Part, y.Part);
        }

        public int GetHashCode(IWrapperWithPart<TPart> obj)
        {
            // A null item hashes to 0, as LINQ's own sets do; others by the supplied comparer when there is one.
            return obj.Part == null ? 0 : _comparer?.GetHashCode(obj.Part) ?? obj.Part.GetHashCode();
        }
    }
}
