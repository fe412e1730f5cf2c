/*
 * COM interface for querying visualizer data: custom viewer counts and lists, property proxies by
 * ID, display strings and browsable state for a field, and inline proxy creation. Every method
 * uses PreserveSig, so failures come back as returned HRESULT ints rather than exceptions. Count
 * methods pair with list methods: a caller reads a total, then fetches a window of it with
 * celtSkip and celtRequested.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.Debugger.Interop;

namespace Microsoft.VisualStudio.Debugger.InteropEE
{
    [ComImport, Guid("82545B58-F203-4835-ACD6-6D0997AA6F25")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEEVisualizerService
    {
        [PreserveSig]
        int GetCustomViewerCount(out uint pcelt);

        /// <summary>
        /// rgViewers is sized by celtRequested (parameter 1), and pceltFetched reports how many
        /// entries were written.
        /// </summary>
        [PreserveSig]
        int GetCustomViewerList([In]uint celtSkip,
                [In]uint celtRequested,
                [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1), System.Runtime.InteropServices.ComAliasName("Microsoft.VisualStudio.Debugger.Interop.DEBUG_CUSTOM_VIEWER")]DEBUG_CUSTOM_VIEWER[] rgViewers,
                out uint pceltFetched);

        [PreserveSig]
        int GetPropertyProxy([In]uint dwID,
                [MarshalAs(UnmanagedType.Interface)]out IPropertyProxyEESide proxy);

        [PreserveSig]
        int GetValueDisplayStringCount([In]uint DisplayKind,
                [MarshalAs(UnmanagedType.Interface), In]IDebugField propertyOrField,
                out uint pcelt);

        /// <summary>
        /// Both output arrays are sized by celtRequested (parameter 3), so rgStrings and
        /// rgIsExpression line up entry by entry.
        /// </summary>
        [PreserveSig]
        int GetValueDisplayStrings(
                [In, System.Runtime.InteropServices.ComAliasName("Microsoft.VisualStudio.Debugger.Interop.DisplayKind")]enum_DisplayKind DisplayKind,
                [MarshalAs(UnmanagedType.Interface), In]IDebugField propertyOrField,
                [In]uint celtSkip,
                [In]uint celtRequested,
                [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3, ArraySubType = UnmanagedType.BStr)]string[] rgStrings,
                [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)]int[] rgIsExpression,
                out uint pceltFetched);

        [PreserveSig]
        int GetBrowsableState([MarshalAs(UnmanagedType.Interface), In]IDebugField propertyOrField, [Out, MarshalAs(UnmanagedType.LPArray), System.Runtime.InteropServices.ComAliasName("Microsoft.VisualStudio.Debugger.Interop.BrowsableKind")]enum_BrowsableKind[] BrowsableKind);

        [PreserveSig]
        int PossiblyHasInlineProxy(out int mayHaveProxy);

        /// <summary>
        /// Returns the proxy, an int flag and a BSTR error text, which is marshaled to a managed
        /// string.
        /// </summary>
        [PreserveSig]
        int CreateInlineProxy([MarshalAs(UnmanagedType.Interface)]out IDebugObject proxy, out int IsExceptionNotProxy,
            [MarshalAs(UnmanagedType.BStr)]out string errorString);
    }
}
