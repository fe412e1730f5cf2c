using System;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace DebuggerShared.Services
{
    /// <summary>
    /// A string the debuggee keeps in a named memory-mapped file (its length, then its UTF-8 bytes), readable after it exits.
    /// </summary>
    public class SharedString : IDisposable
    {
        private const long Capacity = 64 * 1024;
        private readonly MemoryMappedFile _file;

        public SharedString(string name)
        {
            _file = MemoryMappedFile.CreateOrOpen(name, Capacity);
        }

        public string ReadString()
        {
            using (var view = _file.CreateViewAccessor())
            {
                var length = view.ReadInt32(0);
                var bytes = new byte[length];
                view.ReadArray(sizeof(int), bytes, 0, length);
                return Encoding.UTF8.GetString(bytes);
            }
        }

        public void Dispose()
        {
            _file.Dispose();
        }
    }
}
