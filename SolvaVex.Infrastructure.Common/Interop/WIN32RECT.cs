/*
 * Four int edges laid out sequentially, in the same order as the Win32 RECT structure, for
 * interop.
 */
namespace SolvaVex.Infrastructure.Common.Interop
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct WIN32RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

}
