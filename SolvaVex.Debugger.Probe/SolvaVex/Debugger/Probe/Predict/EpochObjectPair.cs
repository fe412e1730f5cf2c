/*
 * Immutable pairing of an int epoch with any object, both fixed at construction and exposed
 * read-only.
 */
namespace SolvaVex.Debugger.Probe.Predict
{
    public class EpochObjectPair
    {
        private readonly object _object;
        private readonly int _epoch;

        public int Epoch => _epoch;

        public object Object => _object;

        public EpochObjectPair(int epoch, object o)
        {
            _epoch = epoch;
            _object = o;
        }

    }
}
