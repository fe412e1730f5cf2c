/*
 * Wraps the debugger's internal services behind one managed contract. It exposes the current
 * session, stack frames, code context and breakpoint manager, visualizer display, object IDs,
 * numeric and string debugger options, and source-file lookup by checksum or document context.
 * Most methods return an int status code and pass their results back through out parameters.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Interop;
#pragma warning restore 618

namespace DebuggerShared.Services.Debugger
{
    public interface IDebuggerInternalAdapter
    {
        int ShowVisualizer(DEBUG_PROPERTY_INFO[] data, [In] uint visualizerId);

        IDebugStackFrame2 CurrentStackFrame { get; set; }

        IDebugSession3 CurrentSession { get; }

        IBreakpointManager BreakpointManager { get; }

        IDebugCodeContext2 CurrentCodeContext { get; }

        IDebugStackFrame2 TopMostStackFrame { get; }

        int CreateObjectID(DEBUG_PROPERTY_INFO[] data);

        /// <summary>
        /// RegisterInternalEventSink and UnregisterInternalEventSink form a pair that takes the
        /// same sink object.
        /// </summary>
        int RegisterInternalEventSink(IDebuggerInternalEvents events);
     
        int UnregisterInternalEventSink(IDebuggerInternalEvents events);

        uint GetDebuggerOption(DEBUGGER_OPTIONS option);
     
        void SetDebuggerOption(DEBUGGER_OPTIONS option, uint newValue);

        int IndicateEvalRequiresRefresh(DEBUG_PROPERTY_INFO[] src);

        int GetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, out string value);

        int SetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, string value);

        int GetSourceFileWithChecksum(string bstrSearchFilePath, ref Guid checksumAlgorithm, Array Checksum, out string bstrFoundFilePath);

        int GetSourceFileFromDocumentContext(IDebugDocumentContext2 pDocumentContext, IDebugCodeContext2 pCodeContext, out string bstrFoundFilePath, out Guid checksumAlgorithm, out Array Checksum);
    }
}
