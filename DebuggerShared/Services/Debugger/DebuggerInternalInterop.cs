/*
 * The debugger's internal COM contracts that the adapters and sinks use: its event sink, its
 * breakpoint manager, its data tip manager and its string options. The IDE declares them in an
 * interop assembly of its own that is not published, so their interface ids are not written here:
 * these declarations carry the shape the code calls.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Debugger
{
    /// <summary>
    /// The debugger's string-valued options, read and written through the internal adapter.
    /// </summary>
    public enum DEBUGGER_STRING_OPTIONS
    {
        DBG_OPT_SYMBOL_PATH,
        DBG_OPT_SYMBOL_CACHE_DIR,
        DBG_OPT_SYMBOL_EXCLUDE_LIST,
        DBG_OPT_SYMBOL_INCLUDE_LIST
    }

    /// <summary>
    /// The callbacks the debugger makes to a sink registered with RegisterInternalEventSink; each
    /// returns an HRESULT.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebuggerInternalEvents
    {
        [PreserveSig] int OnSessionCreate([In, MarshalAs(UnmanagedType.Interface)] IDebugSession2 pSession);
        [PreserveSig] int OnSessionDestroy([In, MarshalAs(UnmanagedType.Interface)] IDebugSession2 pSession);
        [PreserveSig] int OnProcessRegister([In, MarshalAs(UnmanagedType.Interface)] IDebugCoreServer2 pServer, [In, MarshalAs(UnmanagedType.Interface)] IDebugProcess2 pProcess);
        [PreserveSig] int OnProcessDeregister([In, MarshalAs(UnmanagedType.Interface)] IDebugCoreServer2 pServer, [In, MarshalAs(UnmanagedType.Interface)] IDebugProcess2 pProcess);
        [PreserveSig] int OnCurrentProcessChange();
        [PreserveSig] int OnCurrentProgramChange();
        [PreserveSig] int OnCurrentThreadChange();
        [PreserveSig] int OnCurrentFrameChange();
        [PreserveSig] int OnCurrentStatementChange();
        [PreserveSig] int OnModeChange([In] uint NewDebugMode);
        [PreserveSig] int OnEnterRunMode();
        [PreserveSig] int OnProcessCreate([In, MarshalAs(UnmanagedType.Interface)] IDebugProcess2 pProcess);
        [PreserveSig] int OnProcessDestroy([In, MarshalAs(UnmanagedType.Interface)] IDebugProcess2 pProcess);
        [PreserveSig] int OnThreadCreate([In, MarshalAs(UnmanagedType.Interface)] IDebugThread2 pThread);
        [PreserveSig] int OnThreadDestroy([In, MarshalAs(UnmanagedType.Interface)] IDebugThread2 pThread);
        [PreserveSig] int OnTimeContextChange();
        [PreserveSig] int OnShellModeChange([In] uint NewShellMode);
        [PreserveSig] int OnSetNextStatement();
    }

    /// <summary>
    /// The debugger's breakpoint manager: tells an IBreakpointEvents sink when breakpoints change.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBreakpointManager
    {
        [PreserveSig] int AdviseEvents([In, MarshalAs(UnmanagedType.Interface)] IBreakpointEvents pEvents);
        [PreserveSig] int UnadviseEvents([In, MarshalAs(UnmanagedType.Interface)] IBreakpointEvents pEvents);
    }

    /// <summary>
    /// The debugger's data tip manager: tells an IDataTipEvents sink about data tips.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDataTipManager
    {
        [PreserveSig] int AdviseEvents([In, MarshalAs(UnmanagedType.Interface)] IDataTipEvents pEvents);
        [PreserveSig] int UnadviseEvents([In, MarshalAs(UnmanagedType.Interface)] IDataTipEvents pEvents);
    }
}
