#if NET35
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

// .NET 3.5 has no System.IO.MemoryMappedFiles: the members the linked pipe source and the serializer use,
// over the Win32 named file mappings that .NET 4's MemoryMappedFile also opens (the debugger's end).
namespace System.IO.MemoryMappedFiles
{
    internal sealed class MemoryMappedFile : IDisposable
    {
        private const uint PAGE_READWRITE = 0x04;
        private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

        private readonly IntPtr _handle;
        private readonly long _capacity;

        private MemoryMappedFile(IntPtr handle, long capacity)
        {
            _handle = handle;
            _capacity = capacity;
        }

        public static MemoryMappedFile CreateOrOpen(string mapName, long capacity)
        {
            var handle = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PAGE_READWRITE, (uint)(capacity >> 32), (uint)capacity, mapName);
            if (handle == IntPtr.Zero)
            {
                throw new IOException("Unable to open the memory-mapped file " + mapName, Marshal.GetHRForLastWin32Error());
            }
            return new MemoryMappedFile(handle, capacity);
        }

        public unsafe Stream CreateViewStream()
        {
            var view = MapViewOfFile(_handle, FILE_MAP_ALL_ACCESS, 0, 0, UIntPtr.Zero);
            if (view == IntPtr.Zero)
            {
                throw new IOException("Unable to map the memory-mapped file", Marshal.GetHRForLastWin32Error());
            }
            return new ViewStream((byte*)view, _capacity);
        }

        public void Dispose()
        {
            CloseHandle(_handle);
        }

        private sealed unsafe class ViewStream : UnmanagedMemoryStream
        {
            private readonly byte* _view;

            public ViewStream(byte* view, long capacity) : base(view, capacity, capacity, FileAccess.ReadWrite)
            {
                _view = view;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                UnmapViewOfFile((IntPtr)_view);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}

namespace MemoryMessagePipe
{
    internal static class WaitHandleExtensions
    {
        /// <summary>
        /// .NET 3.5's WaitHandle implements Dispose explicitly only.
        /// </summary>
        public static void Dispose(this WaitHandle waitHandle)
        {
            waitHandle.Close();
        }
    }
}
#endif
