namespace SolvaVex.Infrastructure.Common.Interop
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct WIN32POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// What a mouse hook receives in lParam; only the leading cursor position is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WIN32MOUSEHOOKSTRUCT
    {
        public WIN32POINT pt;
    }
}
