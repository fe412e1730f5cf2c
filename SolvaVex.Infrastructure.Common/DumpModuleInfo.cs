/*
 * Describes one module by name, base address and size, alongside its debugger module interface.
 */
using System;
using Microsoft.VisualStudio.Debugger.Interop;

namespace SolvaVex.Infrastructure.Common
{
    public class DumpModuleInfo
    {
        public DumpModuleInfo(string name, ulong address, uint size, IDebugModule2 module)
        {
            Name = name;
            Address = address;
            Size = size;
            // The cast throws InvalidCastException when the module does not implement
            // IDebugModule3; a null module stays null.
            Module = (IDebugModule3) module;

        }

        public string Name { get; }
        public UInt64 Address { get; }
        public uint Size { get; }
        public IDebugModule3 Module { get; }
    }
}
