/*
 * COM interfaces that build IDebugField type descriptions. The base interface makes primitive
 * types from an element-type code and pointers to an existing type field. The derived interface
 * adds arrays of a given rank. Each method returns its HRESULT as an int and passes the new field
 * back through an out parameter, so one result can be fed into the next call to compose nested
 * types.
 */
using System;
using Microsoft.VisualStudio.Debugger.Interop;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Debugger.InteropEE
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("796AE40B-6CDA-4f05-A663-D282A93AC7D4")]
    public interface IDebugTypeFieldBuilder
    {
        [PreserveSig]
        int CreatePrimitive(
            [In] UInt32 dwElementType, 
            [MarshalAs(UnmanagedType.Interface)] out IDebugField pTypeField);

        [PreserveSig]
        int CreatePointerToType(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugField pTypeField, 
            [MarshalAs(UnmanagedType.Interface)] out IDebugField pPtrToTypeField);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("EED3392E-C13A-42A9-932F-145C12B4FB5C")]
    public interface IDebugTypeFieldBuilder2 : IDebugTypeFieldBuilder
    {
        /// <summary>
        /// These are redeclared with new so that the derived COM vtable lists the inherited slots
        /// first, in base order, before CreateArrayOfType.
        /// </summary>
        [PreserveSig]
        new int CreatePrimitive(
            [In] UInt32 dwElementType, 
            [MarshalAs(UnmanagedType.Interface)] out IDebugField pTypeField);

        [PreserveSig]
        new int CreatePointerToType(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugField pTypeField, 
            [MarshalAs(UnmanagedType.Interface)] out IDebugField pPtrToTypeField);

        // Return an array of the given rank
        [PreserveSig]
        int CreateArrayOfType(
            [In, MarshalAs(UnmanagedType.Interface)] IDebugField pTypeField,
            [In] UInt32 rank,
            [MarshalAs(UnmanagedType.Interface)] out IDebugField pArrayOfTypeField);
    }
}
