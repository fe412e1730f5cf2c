/*
 * Mode-specific stack-frame document provider that the proxy selects when the current mode
 * includes UnderSolvaVex. It resolves a frame's file path to a local path only if that file exists
 * on disk.
 */
using System.ComponentModel.Composition;
using System.IO;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.CloudDebugger.Protocol.State;
using Microsoft.VisualStudio.Debugger.Interop;

namespace SolvaVex.Infrastructure.Common.Services
{
    [Export(typeof(IStackFrameDocumentInfoProviderSpecific))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class StackFrameDocumentInfoProviderSpecific : IStackFrameDocumentInfoProviderSpecific, IStackFrameDocumentInfoProvider
    {
        /// <summary>
        /// Returns the frame's path unchanged when the file exists and null otherwise. Being
        /// virtual, it lets a derived provider change the lookup.
        /// </summary>
        public virtual string DocumentLocalFilePath(StackFrameInfo frame)
        {
            if (!File.Exists(frame.FilePath))
                return null;

            return frame.FilePath;
        }

        /// <summary>
        /// Serves the add-on inside Visual Studio. The proxy selects providers by this flag.
        /// </summary>
        public SolvaVexDebuggerMode SupportedModes { get; } = SolvaVexDebuggerMode.UnderSolvaVex;
    }
}
