/*
 * Describes the source document behind a debugger stack frame. It holds the local and original
 * file paths, the start and end positions, optional source text, and the frame's info converted to
 * StackFrameInfo at construction. Only the local path is required by the constructor. IsTopFrame
 * is left for callers to set.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using SolvaVex.CloudDebugger.Protocol.State;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common.Extensions;

namespace SolvaVex.Infrastructure.Common.Services
{
    public class StackFrameDocumentInfo
    {
        public StackFrameDocumentInfo(IDebugStackFrame2 frame, string localFilePath, DebuggerPosition startLocation, DebuggerPosition endLocation, string originalFilePath, string sourceCode = null)
        {
            // A null local path throws here. The original path and source code may be null.
            LocalFilePath = localFilePath ?? throw new ArgumentNullException(nameof(localFilePath));
            // The frame is read once in the constructor, and StackFrameInfo has no setter.
            StackFrameInfo = frame.GetFrameInfo().ToStackFrameInfo();
            StartLocation = startLocation;
            EndLocation = endLocation;
            SourceCode = sourceCode;
            OriginalFilePath = originalFilePath;
        }

        public StackFrameInfo StackFrameInfo { get; }

        public DebuggerPosition StartLocation { get; }

        public DebuggerPosition EndLocation { get; }

        public string LocalFilePath { get; set; }

        public string OriginalFilePath { get; set; }

        public string SourceCode { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays false until a caller sets it.
        /// </summary>
        public bool IsTopFrame { get; set; }

        public override string ToString()
        {
            return $"StartLocation: {StartLocation}, EndLocation: {EndLocation}, FileName: {LocalFilePath}";
        }


    }
}
