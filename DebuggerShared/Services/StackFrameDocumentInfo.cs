/*
 * Builds a snapshot of where a paused stack frame stands in source. The constructor asks the frame
 * for its document context, converts the statement range from the debugger's zero-based text
 * positions to one-based positions, and reads the file name. A missing document context stops
 * construction with an exception, while a failed statement range lookup is only logged.
 */
using System;
using System.Runtime.InteropServices;
using DebuggerShared.Extension_Methods;
using EnvDTE80;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace DebuggerShared.Services
{
    public class StackFrameDocumentInfo
    {
        public DebuggerPosition StartLocation { get; private set; }
        public DebuggerPosition EndLocation { get; private set; }
        public string FileName { get; set; }

        public StackFrameDocumentInfo(IDebugStackFrame2 stackFrame)
        {
            if (stackFrame == null)
            {
                throw new ArgumentNullException("stackFrame");
            }

            IDebugDocumentContext2 documentContext;
            var hResult = stackFrame.GetDocumentContext(out documentContext);
            Marshal.ThrowExceptionForHR(hResult);

            var start = new TEXT_POSITION[1];
            var end = new TEXT_POSITION[1];
            hResult = documentContext.GetStatementRange(start, end);
            // A failed range is logged but not fatal. The arrays then keep their default zeroed
            // entries, which convert to position (1, 1).
            if (!HResult.Succeeded(hResult))
            {
                Logger.SolvaVex.WarnFormat(@"Getting StackFrameDocumentInfo for {0}, GetStatementRange failed with HRESULT {1}", stackFrame.GetName(),
                    hResult);
            }

            StartLocation = TextPosToLocation(start[0]);
            EndLocation = TextPosToLocation(end[0]);

            string fileName;
            documentContext.GetName(enum_GETNAME_TYPE.GN_FILENAME, out fileName);
            FileName = fileName;
        }

        private static DebuggerPosition TextPosToLocation(TEXT_POSITION position)
        {
            return new DebuggerPosition(1 + (int) position.dwLine, 1 + (int) position.dwColumn);
        }

        public override string ToString()
        {
            return string.Format("StartLocation: {0}, EndLocation: {1}, FileName: {2}", StartLocation, EndLocation, FileName);
        }
    }
}
