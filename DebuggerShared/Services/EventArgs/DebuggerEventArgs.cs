/*
 * Event data of the debugger, window and text view events that VisualStudioEvents, TextViewEvents
 * and SystemHook raise. Each carries what its source handed over, set once by the constructor.
 */
using System;
using EnvDTE;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Services.EventArgs
{
    /// <summary>
    /// Unlike the other event data here, it has no constructor and settable properties, so whoever
    /// raises the event fills them in after creating it.
    /// </summary>
    public class DebugModeChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// EnvDTE's mode the debugger has just entered: design, break or run.
        /// </summary>
        public dbgDebugMode NewMode { get; set; }

        public dbgEventReason Reason { get; set; }
    }

    /// <summary>
    /// Holds the two values of DTE's enter-break-mode event: why the debugger broke (a breakpoint,
    /// an exception, a step) and the execution action.
    /// </summary>
    public class DebuggerEnterBreakModeArgs : System.EventArgs
    {
        public DebuggerEnterBreakModeArgs(dbgEventReason reason, dbgExecutionAction executionAction)
        {
            Reason = reason;
            ExecutionAction = executionAction;
        }

        public dbgEventReason Reason { get; }

        /// <summary>
        /// Get-only here, so a handler can read the action but cannot choose a new one through
        /// these arguments.
        /// </summary>
        public dbgExecutionAction ExecutionAction { get; }
    }

    public class DebuggerProcessLoadEventArgs : System.EventArgs
    {
        public DebuggerProcessLoadEventArgs(IDebugProcess2 process)
        {
            Process = process;
        }

        public IDebugProcess2 Process { get; }
    }

    /// <summary>
    /// All six values come from the constructor and are read-only, so a handler sees the module
    /// load exactly as it was reported.
    /// </summary>
    public class ModuleLoadedInDebuggerEventArgs : System.EventArgs
    {
        public ModuleLoadedInDebuggerEventArgs(uint processId, string modulePath, string moduleLoadMessage, bool isUserCode, string moduleName, string symbolsPath)
        {
            ProcessID = processId;
            ModulePath = modulePath;
            ModuleLoadMessage = moduleLoadMessage;
            IsUserCode = isUserCode;
            ModuleName = moduleName;
            SymbolsPath = symbolsPath;
        }

        public uint ProcessID { get; }

        public string ModulePath { get; }

        public string ModuleLoadMessage { get; }

        public bool IsUserCode { get; }

        public string ModuleName { get; }

        public string SymbolsPath { get; }
    }

    /// <summary>
    /// Carries the frame of the document window the event concerns.
    /// </summary>
    public class DocumentWindowArgs : System.EventArgs
    {
        public DocumentWindowArgs(IVsWindowFrame frame)
        {
            Frame = frame;
        }

        public IVsWindowFrame Frame { get; }
    }

    /// <summary>
    /// The window's new position and size, as DTE's window-moved event reports them.
    /// </summary>
    public class WindowMovedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Note the order: top comes before left, then width and height, so callers must not pass x
        /// before y.
        /// </summary>
        public WindowMovedEventArgs(Window movedWindow, int top, int left, int width, int height)
        {
            MovedWindow = movedWindow;
            Top = top;
            Left = left;
            Width = width;
            Height = height;
        }

        public Window MovedWindow { get; }

        public int Top { get; }

        public int Left { get; }

        public int Width { get; }

        public int Height { get; }
    }

    /// <summary>
    /// The window that took focus and the one that gave it up, in that order.
    /// </summary>
    public class InnerWindowActivatedArgs : System.EventArgs
    {
        public InnerWindowActivatedArgs(Window gotFocus, Window lostFocus)
        {
            GotFocus = gotFocus;
            LostFocus = lostFocus;
        }

        public Window GotFocus { get; }

        public Window LostFocus { get; }
    }

    /// <summary>
    /// Base for text view events; TextViewScrollEventArgs adds the visible line range to the same
    /// view.
    /// </summary>
    public class TextViewEventArgs : System.EventArgs
    {
        public TextViewEventArgs(IVsTextView view)
        {
            View = view;
        }

        public IVsTextView View { get; }
    }

    /// <summary>
    /// The lines are one-based: the first and the last line the view shows after the scroll.
    /// </summary>
    public class TextViewScrollEventArgs : TextViewEventArgs
    {
        public TextViewScrollEventArgs(IVsTextView view, int firstVisibleLine, int lastVisibleLine) : base(view)
        {
            FirstVisibleLine = firstVisibleLine;
            LastVisibleLine = lastVisibleLine;
        }

        public int FirstVisibleLine { get; }

        public int LastVisibleLine { get; }
    }

    /// <summary>
    /// One call of a Windows hook; a handler that sets Handled keeps it from the next hook.
    /// </summary>
    public class HookProcArgs : System.EventArgs
    {
        /// <summary>
        /// The three values Windows passes to a hook procedure, kept unchanged; what WParam and
        /// LParam mean depends on the kind of hook and on Code.
        /// </summary>
        public HookProcArgs(int code, IntPtr wParam, IntPtr lParam)
        {
            Code = code;
            WParam = wParam;
            LParam = lParam;
        }

        public int Code { get; }

        public IntPtr WParam { get; }

        public IntPtr LParam { get; }

        /// <summary>
        /// The only settable member, and it starts false.
        /// </summary>
        public bool Handled { get; set; }
    }
}
