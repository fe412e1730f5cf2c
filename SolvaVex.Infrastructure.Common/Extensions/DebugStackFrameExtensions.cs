/*
 * Turns a Visual Studio debug stack frame into the protocol's StackFrameInfo. GetFrameInfo fills a
 * FRAMEINFO with the function name and the frame interface. ToStackFrameInfo then uses that frame
 * interface to look up the source file's name.
 */
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.CloudDebugger.Protocol.State;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    internal static class DebugStackFrameExtensions
    {
        public static FRAMEINFO GetFrameInfo(this IDebugStackFrame2 frame)
        {
            var info = new FRAMEINFO[1];
            // FIF_FRAME is the flag that fills m_pFrame, which ToStackFrameInfo depends on. The
            // interop call writes into a one-element array.
            frame.GetInfo(enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_FRAME, 0, info);
            return info[0];
        }

        /// <summary>
        /// The file the frame stands in; null when the frame has no source document.
        /// </summary>
        public static StackFrameInfo ToStackFrameInfo(this FRAMEINFO frameInfo)
        {
            string filePath = null;
            IDebugDocumentContext2 documentContext;
            // Zero is S_OK. Any other result, a missing frame or a null context leaves FilePath
            // null.
            if (frameInfo.m_pFrame != null && frameInfo.m_pFrame.GetDocumentContext(out documentContext) == 0 && documentContext != null)
            {
                documentContext.GetName(enum_GETNAME_TYPE.GN_FILENAME, out filePath);
            }
            return new StackFrameInfo { FilePath = filePath };
        }
    }
}
