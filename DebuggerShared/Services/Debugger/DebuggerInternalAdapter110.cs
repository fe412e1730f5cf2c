/*
 * Wraps the debugger service object in a private COM interface declaration and exposes part of it
 * through IDebuggerInternalAdapter. The constructor casts the IVsDebugger to that interface once
 * and keeps the result, and each public member forwards straight to it with no state of its own.
 * Members behave in three ways: int-returning methods hand the raw HRESULT back to the caller,
 * properties raise failures as exceptions through the interop layer, and GetDebuggerOption and
 * SetDebuggerOption check the HRESULT themselves and throw on failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Services.Debugger
{
    /// <summary>
    /// Only some members of the nested COM interface have public wrappers here; the rest are
    /// declared to keep the interface layout intact.
    /// </summary>
    internal class DebuggerInternalAdapter110 : IDebuggerInternalAdapter
    {
        /// <summary>
        /// Declared as IUnknown-based, so the runtime calls each member through its vtable slot in
        /// declaration order, and the GUID selects the interface during QueryInterface. Every
        /// method and property accessor below, used or not, must stay in place and in order:
        /// removing or moving one would shift the slots of all later members and send calls to the
        /// wrong native function.
        /// </summary>
        [ComImport, Guid("1DA40549-8CCC-48CF-B99B-FC22FE3AFEDF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDebuggerInternal110
        {
            /// <summary>
            /// PreserveSig makes the method return the native HRESULT as an int instead of
            /// throwing, so callers see failure only as a negative return value.
            /// </summary>
            [PreserveSig]
            int GetSourceFileWithChecksum([In, MarshalAs(UnmanagedType.BStr)] string bstrSearchFilePath, [In] ref Guid checksumAlgorithm, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] Array Checksum, [MarshalAs(UnmanagedType.BStr)] out string bstrFoundFilePath);

            [PreserveSig]
            int GetSourceFileFromDocumentContext([In, MarshalAs(UnmanagedType.Interface)] IDebugDocumentContext2 pDocumentContext, [In, MarshalAs(UnmanagedType.Interface)] IDebugCodeContext2 pCodeContext, [MarshalAs(UnmanagedType.BStr)] out string bstrFoundFilePath, out Guid checksumAlgorithm, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] out Array Checksum);

            [PreserveSig]
            int GetCodeContextOfExpression([In, MarshalAs(UnmanagedType.BStr)] string expression, [MarshalAs(UnmanagedType.Interface)] out IDebugCodeContext2 ppCodeContext, [MarshalAs(UnmanagedType.BStr)] out string error);

            [PreserveSig]
            int GetDebuggerOption([In] DEBUGGER_OPTIONS option, out uint value);

            [PreserveSig]
            int GetDebuggerStringOption([In] DEBUGGER_STRING_OPTIONS option, [MarshalAs(UnmanagedType.BStr)] out string value);

            [PreserveSig]
            int SetDebuggerOption([In] DEBUGGER_OPTIONS option, [In] uint value);

            [PreserveSig]
            int SetDebuggerStringOption([In] DEBUGGER_STRING_OPTIONS option, [In, MarshalAs(UnmanagedType.BStr)] string value);

            [PreserveSig]
            int SetNextStatement([In, MarshalAs(UnmanagedType.Interface)] IDebugCodeContext2 pCodeContext);

            [PreserveSig]
            int RunToStatement([In, MarshalAs(UnmanagedType.Interface)] IDebugCodeContext2 pCodeContext);

            [PreserveSig]
            int GoToSource([In, MarshalAs(UnmanagedType.Interface)] IDebugDocumentContext2 pDocContext, [In, MarshalAs(UnmanagedType.Interface)] IDebugCodeContext2 pCodeContext);

            [PreserveSig]
            int GoToDisassembly([In, MarshalAs(UnmanagedType.Interface)] IDebugCodeContext2 pCodeContext, [In, MarshalAs(UnmanagedType.Interface)] IDebugProgram2 pProgramOfCodeContext);

            [PreserveSig]
            int EditBreakpoint([In, MarshalAs(UnmanagedType.Interface)] IBreakpoint pBreakpoint, [In] BREAKPOINT_EDIT_OPERATION op);

            [PreserveSig]
            int SetEngineMetric([In] ref Guid engine, [In, MarshalAs(UnmanagedType.BStr)] string metric, [In, MarshalAs(UnmanagedType.Struct)] object var);

            [PreserveSig]
            int UpdateAddressMarkers();

            [PreserveSig]
            int DeleteAddressMarkers();

            [PreserveSig]
            int ShowVisualizer([In, MarshalAs(UnmanagedType.LPArray), ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO")] DEBUG_PROPERTY_INFO[] data, [In] uint visualizerId);

            [PreserveSig]
            int UpdateExpressionValue([In, MarshalAs(UnmanagedType.LPArray), ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO")] DEBUG_PROPERTY_INFO[] data, [In, MarshalAs(UnmanagedType.BStr)] string newValue, [MarshalAs(UnmanagedType.BStr)] out string error);

            [PreserveSig]
            int CreateObjectID([In, MarshalAs(UnmanagedType.LPArray), ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO")] DEBUG_PROPERTY_INFO[] data);

            [PreserveSig]
            int DestroyObjectID([In, MarshalAs(UnmanagedType.LPArray), ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO")] DEBUG_PROPERTY_INFO[] data);

            [PreserveSig]
            int IndicateEvalRequiresRefresh([In, MarshalAs(UnmanagedType.LPArray), ComAliasName("AD7InteropA.DEBUG_PROPERTY_INFO")] DEBUG_PROPERTY_INFO[] src);

            [PreserveSig]
            int RegisterInternalEventSink([In, MarshalAs(UnmanagedType.Interface)] IDebuggerInternalEvents pEvents);

            [PreserveSig]
            int UnregisterInternalEventSink([In, MarshalAs(UnmanagedType.Interface)] IDebuggerInternalEvents pEvents);

            [PreserveSig]
            int IsProcessActivelyBeingDebugged([In, MarshalAs(UnmanagedType.Interface)] IDebugProcess2 pProcess, out bool retVal);

            [PreserveSig]
            int OnCaretMoved();

            [PreserveSig]
            int GetSymbolPathInternal([MarshalAs(UnmanagedType.BStr)] out string pbstrSymbolPath, [MarshalAs(UnmanagedType.BStr)] out string pbstrSymbolCachePath);

            /// <summary>
            /// Properties carry no PreserveSig, so a failing HRESULT from an accessor is turned
            /// into an exception by the interop layer rather than returned. Each get and set takes
            /// a vtable slot of its own, so adding or dropping an accessor shifts later members
            /// just as a method would.
            /// </summary>
            [DispId(0x6001001C)]
            IDebugSession3 CurrentSession
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x6001001D)]
            IDebugProgram2 CurrentProgram
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
                [MethodImpl(MethodImplOptions.InternalCall)]
                [param: MarshalAs(UnmanagedType.Interface)]
                [param: In]
                set;
            }

            [DispId(0x6001001F)]
            IDebugThread2 CurrentThread
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
                [MethodImpl(MethodImplOptions.InternalCall)]
                [param: MarshalAs(UnmanagedType.Interface)]
                [param: In]
                set;
            }

            [DispId(0x60010021)]
            IEnumDebugFrameInfo2 CurrentStack
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x60010022)]
            IDebugStackFrame2 CurrentStackFrame
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
                [MethodImpl(MethodImplOptions.InternalCall)]
                [param: MarshalAs(UnmanagedType.Interface)]
                [param: In]
                set;
            }

            [DispId(0x60010024)]
            IDebugCodeContext2 CurrentCodeContext
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x60010025)]
            IDebugStackFrame2 TopMostStackFrame
            {
                [MethodImpl(MethodImplOptions.InternalCall)]
                [return: MarshalAs(UnmanagedType.Interface)]
                get;
            }

            [DispId(0x60010026)]
            IDebugCodeContext2 TopMostCodeContext
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x60010027)]
            bool InDisassemblyMode
            {
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
                [param: In]
                [MethodImpl(MethodImplOptions.InternalCall)]
                set;
            }

            [DispId(0x60010029)]
            bool InApplyCodeChanges
            {
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x6001002A)]
            bool InBreakMode
            {
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x6001002B)]
            IBreakpointManager BreakpointManager
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x6001002C)]
            bool ArePendingEditsBlockingSetNext
            {
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x6001002D)]
            IDataTipManager DataTipManager
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            [DispId(0x6001002E)]
            IDebugProcess2 CurrentRunModeProcess
            {
                [return: MarshalAs(UnmanagedType.Interface)]
                [MethodImpl(MethodImplOptions.InternalCall)]
                get;
            }

            /// <summary>
            /// These methods sit after the properties in the vtable, so their slots depend on every
            /// accessor declared above them.
            /// </summary>
            [PreserveSig]
            int GetImageInfo([In, MarshalAs(UnmanagedType.BStr)] string imageName, [Out, MarshalAs(UnmanagedType.LPArray), ComAliasName("Microsoft.VisualStudio.Debugger.Interop.Internal.IMAGEINFO_TYPE")] IMAGEINFO_TYPE[] pImageInfoType);

            [PreserveSig]
            int IsInteropSupported([In, MarshalAs(UnmanagedType.BStr)] string imageName);

            [PreserveSig]
            int GetErrorMessageByHRESULT([In, MarshalAs(UnmanagedType.Error)] int err, [MarshalAs(UnmanagedType.BStr)] out string bstrErrorMessage);
        }

        /// <summary>
        /// The only state: set once in the constructor and used by every member, so all calls reach
        /// the same COM object.
        /// </summary>
        private readonly IDebuggerInternal110 _internal;

        public DebuggerInternalAdapter110(IVsDebugger debugger)
        {
            // Casting the runtime-callable wrapper to a ComImport interface issues QueryInterface
            // for the GUID above; if the debugger object does not support it, the cast throws
            // InvalidCastException and no adapter is created.
            _internal = (IDebuggerInternal110)debugger;
        }

        /// <summary>
        /// A plain forwarded read; a COM failure comes out here as an exception, not as a return
        /// code, unlike the int-returning methods below.
        /// </summary>
        public IDebugStackFrame2 TopMostStackFrame
        {
            get
            {
                return _internal.TopMostStackFrame;
            }
        }


        /// <summary>
        /// Returns the HRESULT unchanged, so a caller must test it (a negative value means failure)
        /// before using value.
        /// </summary>
        public int GetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, out string value)
        {
            return _internal.GetDebuggerStringOption(option, out value);
        }

        public int SetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, string value)
        {
            return _internal.SetDebuggerStringOption(option, value);
        }

        public int ShowVisualizer(DEBUG_PROPERTY_INFO[] data, uint visualizerId)
        {
            return _internal.ShowVisualizer(data, visualizerId);
        }

        /// <summary>
        /// Both accessors forward directly, and a failing HRESULT in either throws rather than
        /// being returned.
        /// </summary>
        public IDebugStackFrame2 CurrentStackFrame
        {
            get
            {
                return _internal.CurrentStackFrame;
            }
            set
            {
                _internal.CurrentStackFrame = value;
            }
        }

        public IDebugSession3 CurrentSession
        {
            get
            {
                return _internal.CurrentSession;
            }
        }

        /// <summary>
        /// data is marshalled as a C-style array of DEBUG_PROPERTY_INFO, and the HRESULT comes back
        /// unchanged.
        /// </summary>
        public int CreateObjectID(DEBUG_PROPERTY_INFO[] data)
        {
            return _internal.CreateObjectID(data);
        }

        /// <summary>
        /// checksumAlgorithm is passed by reference and Checksum is marshalled as a SAFEARRAY of
        /// VT_UI1 elements; the found path arrives as a BSTR converted to a string.
        /// </summary>
        public int GetSourceFileWithChecksum(string bstrSearchFilePath, ref Guid checksumAlgorithm, Array Checksum, out string bstrFoundFilePath)
        {
            return _internal.GetSourceFileWithChecksum(bstrSearchFilePath, ref checksumAlgorithm, Checksum, out bstrFoundFilePath);
        }

        /// <summary>
        /// All three results come back through out parameters, with the checksum as a byte
        /// SAFEARRAY; only the int return reports whether the call succeeded.
        /// </summary>
        public int GetSourceFileFromDocumentContext(IDebugDocumentContext2 pDocumentContext, IDebugCodeContext2 pCodeContext, out string bstrFoundFilePath, out Guid checksumAlgorithm, out Array Checksum)
        {
            return _internal.GetSourceFileFromDocumentContext(pDocumentContext, pCodeContext, out bstrFoundFilePath, out checksumAlgorithm, out Checksum);
        }

        /// <summary>
        /// Like the other forwarded properties, a read of this or of CurrentCodeContext throws on a
        /// failing HRESULT.
        /// </summary>
        public IBreakpointManager BreakpointManager
        {
            get
            {
                return _internal.BreakpointManager;
            }
        }

        public IDebugCodeContext2 CurrentCodeContext
        {
            get
            {
                return _internal.CurrentCodeContext;
            }
        }

        /// <summary>
        /// Registration and UnregisterInternalEventSink both return the raw HRESULT, so a failed
        /// call goes unnoticed unless the caller checks the result.
        /// </summary>
        public int RegisterInternalEventSink(IDebuggerInternalEvents events)
        {
            return _internal.RegisterInternalEventSink(events);
        }

        public int UnregisterInternalEventSink(IDebuggerInternalEvents events)
        {

            return _internal.UnregisterInternalEventSink(events);
        }

        /// <summary>
        /// Unlike the other methods, failure is converted here: ThrowExceptionForHR does nothing
        /// for a non-negative HRESULT and throws for a negative one. For example, S_OK (0) or
        /// S_FALSE (1) returns value, while E_FAIL (0x80004005) throws a COMException before value
        /// is returned.
        /// </summary>
        public uint GetDebuggerOption(DEBUGGER_OPTIONS option)
        {
            uint value;
            Marshal.ThrowExceptionForHR(_internal.GetDebuggerOption(option, out value));
            return value;
        }

        /// <summary>
        /// Throws for any negative HRESULT, so for a caller success is a normal return with no code
        /// to check.
        /// </summary>
        public void SetDebuggerOption(DEBUGGER_OPTIONS option, uint newValue)
        {
            Marshal.ThrowExceptionForHR(_internal.SetDebuggerOption(option, newValue));
        }

        /// <summary>
        /// src is marshalled as a C-style array, and the HRESULT is returned as is.
        /// </summary>
        public int IndicateEvalRequiresRefresh(DEBUG_PROPERTY_INFO[] src)
        {
            return _internal.IndicateEvalRequiresRefresh(src);
        }
    }
}
