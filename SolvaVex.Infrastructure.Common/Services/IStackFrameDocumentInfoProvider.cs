using SolvaVex.CloudDebugger.Protocol.State;
using Microsoft.VisualStudio.Debugger.Interop;

namespace SolvaVex.Infrastructure.Common.Services
{
    public interface IStackFrameDocumentInfoProvider
    {
        StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame);

        string DocumentLocalFilePath(StackFrameInfo frame);
    }

    /// <summary>
    /// A provider for some debugger modes; StackframeDocumentInfoProviderProxy picks the one whose
    /// SupportedModes hold the mode in force.
    /// </summary>
    public interface IStackFrameDocumentInfoProviderSpecific : IStackFrameDocumentInfoProvider
    {
        SolvaVexDebuggerMode SupportedModes { get; }
    }
}
