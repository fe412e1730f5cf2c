using System;
using System.IO;

namespace DebuggerShim
{
    /// <summary>
    /// Show all instances, in the debuggee: TakeGCSnapshot notes the collection count before DebuggerHost
    /// writes the addresses of the instances of a type to a file (a count, then each address as a 64-bit
    /// integer); Visualize turns them back into the objects, unless a collection has moved them since.
    /// </summary>
    public static class TypeVisualizer
    {
        // Every collection counts as one of generation 0, whatever generations it collected.
        private static int _collectionCount = -1;

        public static void TakeGCSnapshot()
        {
            _collectionCount = GC.CollectionCount(0);
        }

        /// <summary>
        /// The instances as a T[], or a string naming GCCollectionException when a collection happened since
        /// the snapshot.
        /// </summary>
        public static object Visualize<T>(string binaryFilePath)
        {
            if (_collectionCount != GC.CollectionCount(0))
            {
                return "GCCollectionException: a garbage collection happened since the snapshot, so the addresses are stale";
            }

            using (var reader = new BinaryReader(File.OpenRead(binaryFilePath)))
            {
                var instances = new T[reader.ReadInt32()];
                for (var i = 0; i < instances.Length; i++)
                {
                    instances[i] = (T)ToObject(reader.ReadInt64());
                }
                return instances;
            }
        }

        /// <summary>
        /// The object at the address: written into a reference through the typed reference to it.
        /// </summary>
        private static unsafe object ToObject(long address)
        {
            object result = null;
            var reference = __makeref(result);
            *(IntPtr*)*(IntPtr*)&reference = new IntPtr(address);
            return result;
        }
    }
}
