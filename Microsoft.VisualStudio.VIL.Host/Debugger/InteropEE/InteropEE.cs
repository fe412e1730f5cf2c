/*
 * Declares the COM interop shapes for debugger addresses. Two IUnknown-based interfaces fill a
 * caller-supplied DEBUG_ADDRESS array. Structs with sequential or explicit layout mirror the
 * native memory layout. DEBUG_ADDRESS_UNION pairs a kind tag with a fixed 24-byte overlay in which
 * every member starts at offset zero. The tag therefore decides which overlaid member holds
 * meaningful bytes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Interop;
namespace Microsoft.VisualStudio.Debugger.InteropEE
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("C2E34EBB-8B9D-11D2-9014-00C04FA38338")]
    public interface IDebugAddress
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT as an int instead of raising an exception, so
        /// callers must test it themselves.
        /// </summary>
        [PreserveSig]
        int GetAddress([MarshalAs(UnmanagedType.LPArray), ComAliasName("Microsoft.VisualStudio.Debugger.Interop.DEBUG_ADDRESS"), Out] DEBUG_ADDRESS[] pAddress);
    }

    [ComImport, Guid("877A0DA6-A43E-4046-9BE3-F916AFF4FA7B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugAddress2 : IDebugAddress
    {
        /// <summary>
        /// .NET builds a COM interface's vtable only from members declared on that interface, so
        /// the inherited method is repeated first to keep the slot order matching the native
        /// interface.
        /// </summary>
        [PreserveSig]
        int GetAddress([MarshalAs(UnmanagedType.LPArray), ComAliasName("Microsoft.VisualStudio.Debugger.Interop.DEBUG_ADDRESS"), Out] DEBUG_ADDRESS[] pAddress);
        [PreserveSig]
        int GetProcessId(out uint pProcID);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct BUILT_TYPE
    {
        [ComAliasName("Microsoft.VisualStudio.Debugger.Interop.ULONG32")]
        public uint ulAppDomainID;
        public Guid guidModule;
        [MarshalAs(UnmanagedType.Interface)]
        public IDebugField pUnderlyingField;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct DEBUG_ADDRESS_UNION
    {
        public enum_ADDRESS_KIND dwKind;
        public DEBUG_ADDRESS_UNION_MEMBERS unionmember;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 8, Size = 24)]
    public struct DEBUG_ADDRESS_UNION_MEMBERS
    {
        [FieldOffset(0)]
        public METADATA_ADDRESS_ARRAYELEM addrArrayElem;
        [FieldOffset(0)]
        public METADATA_ADDRESS_FIELD addrField;
        [FieldOffset(0)]
        public METADATA_ADDRESS_METHOD addrMethod;
        [FieldOffset(0)]
        public NATIVE_ADDRESS addrNative;
        [FieldOffset(0)]
        public METADATA_ADDRESS_PARAM addrParam;
        [FieldOffset(0)]
        public UNMANAGED_ADDRESS_THIS_RELATIVE addrThisRel;
        [FieldOffset(0)]
        public UNMANAGED_ADDRESS_PHYSICAL addrUPhysical;
        [FieldOffset(0)]
        public uint unused;
    }
}
