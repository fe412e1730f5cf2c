using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.CloudDebugger.Protocol.State;
using SolvaVex.Infrastructure.Common.Interop;

namespace SolvaVex.Infrastructure.Common.Services
{
    public partial class StackFrameDocumentInfoProviderSpecific
    {
        /// <summary>
        /// The frame's statement range, converted from the debugger's zero-based positions to
        /// one-based ones, and its file; null when the frame has no document or the file is not on
        /// local disk.
        /// </summary>
        public virtual StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame)
        {
            IDebugDocumentContext2 documentContext;
            if (HResult.Failed(frame.GetDocumentContext(out documentContext)) || documentContext == null)
            {
                return null;
            }

            string originalFilePath;
            documentContext.GetName(enum_GETNAME_TYPE.GN_FILENAME, out originalFilePath);

            var localFilePath = DocumentLocalFilePath(new StackFrameInfo { FilePath = originalFilePath });
            if (localFilePath == null)
            {
                return null;
            }

            var start = new TEXT_POSITION[1];
            var end = new TEXT_POSITION[1];
            documentContext.GetStatementRange(start, end);

            return new StackFrameDocumentInfo(frame, localFilePath, ToPosition(start[0]), ToPosition(end[0]), originalFilePath);
        }

        private static DebuggerPosition ToPosition(TEXT_POSITION position)
        {
            return new DebuggerPosition(1 + (int)position.dwLine, 1 + (int)position.dwColumn);
        }
    }
}
