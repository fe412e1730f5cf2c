/*
 * Shared MEF part exported both as itself and as IStackFrameDocumentInfoProvider. At construction
 * it picks, from all imported mode-specific providers, the one whose SupportedModes include the
 * current Consts.SolvaVexDebuggerMode. It then forwards both lookup methods to that provider.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolvaVex.CloudDebugger.Protocol.State;
using Microsoft.VisualStudio.Debugger.Interop;

namespace SolvaVex.Infrastructure.Common.Services
{
    [Export]
    [Export(typeof(IStackFrameDocumentInfoProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StackframeDocumentInfoProviderProxy : IStackFrameDocumentInfoProvider
    {
        public IStackFrameDocumentInfoProviderSpecific Provider { get; }

        [ImportingConstructor]
        public StackframeDocumentInfoProviderProxy(
            [ImportMany] IEnumerable<IStackFrameDocumentInfoProviderSpecific> providers)
        {
            // In Warmup mode no provider is chosen and Provider stays null, so the forwarding
            // methods cannot be used in that mode.
            if (Consts.SolvaVexDebuggerMode != SolvaVexDebuggerMode.Warmup)
            {
                // HasFlag lets one provider serve several modes. Single throws if no provider
                // matches the mode or if more than one does.
                Provider = providers.Single(p => p.SupportedModes.HasFlag(Consts.SolvaVexDebuggerMode));
            }
        }

        public StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame)
        {
            return Provider.GetDocumentInfo(frame);
        }

        public string DocumentLocalFilePath(StackFrameInfo frame)
        {
            return Provider.DocumentLocalFilePath(frame);
        }
    }
}
