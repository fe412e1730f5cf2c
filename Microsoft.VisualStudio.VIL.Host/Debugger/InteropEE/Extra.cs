/*
 * COM interop declarations for the debugger's evaluator layer: an enumerator over IDebugField
 * objects whose methods return raw HRESULT ints, and a type description that pairs a kind value
 * with a union of metadata and PDB type data.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Debugger.InteropEE;

namespace Microsoft.VisualStudio.Debugger.InteropEE
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("C2E34EBC-8B9D-11D2-9014-00C04FA38338")]
    public interface IEnumDebugFields
    {
        /// <summary>
        /// rgelt is sized by celt (parameter 0), and pceltFetched reports how many entries were
        /// actually filled.
        /// </summary>
        [PreserveSig]
        int Next([In] uint celt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0, ArraySubType = UnmanagedType.Interface)] IDebugField[] rgelt, [In, Out] ref uint pceltFetched);
        [PreserveSig]
        int Skip([In] uint celt);
        [PreserveSig]
        int Reset();
        [PreserveSig]
        int Clone([MarshalAs(UnmanagedType.Interface), Out] out IEnumDebugFields ppEnum);
        [PreserveSig]
        int GetCount([Out] out uint pcelt);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct TYPE_INFO
    {
        public enum_dwTYPE_KIND dwKind;
        public TYPE_INFO_UNION type;
    }

    [StructLayout(LayoutKind.Explicit, Size = 24, Pack = 8)]
    public struct TYPE_INFO_UNION
    {
        /// <summary>
        /// Both members start at offset 0 inside the fixed 24 bytes, so writing one overwrites the
        /// other.
        /// </summary>
        [FieldOffset(0)]
        public METADATA_TYPE typeMeta;
        [FieldOffset(0)]
        public PDB_TYPE typePdb;
    }
}
