using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.CloudDebugger.Protocol.State;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.BaseLibraries
{
    /// <summary>
    /// StackframeDocumentInfoProviderProxy takes the single provider MEF finds whose modes hold the
    /// one in force (inside Visual Studio, UnderSolvaVex). The proxy itself reads Consts, which
    /// needs WPF, so the tests ask MEF as the proxy does.
    /// </summary>
    public class StackFrameDocumentInfoProviderTests
    {
        [Fact]
        public void InsideVisualStudioTheProgramsProviderResolvesLocalFiles()
        {
            var providers = new CompositionContainer(new TypeCatalog(typeof(StackFrameDocumentInfoProviderSpecific), typeof(CloudProvider)))
                .GetExportedValues<IStackFrameDocumentInfoProviderSpecific>();
            var provider = Assert.Single(providers, p => p.SupportedModes.HasFlag(SolvaVexDebuggerMode.UnderSolvaVex));
            var file = Path.GetTempFileName();
            try
            {
                Assert.IsType<StackFrameDocumentInfoProviderSpecific>(provider);
                Assert.Equal(file, provider.DocumentLocalFilePath(new StackFrameInfo { FilePath = file }));
                Assert.Null(provider.DocumentLocalFilePath(new StackFrameInfo { FilePath = file + ".missing" }));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WorkspaceProvidersAreChosenByMode()
        {
            var factory = new CompositionContainer(new TypeCatalog(typeof(WorkspaceProviderFactory), typeof(LocalWorkspace), typeof(CloudWorkspace)))
                .GetExportedValue<WorkspaceProviderFactory>();

            Assert.IsType<CloudWorkspace>(factory.GetProvider(SolvaVexDebuggerMode.CloudDebugger));
            Assert.IsType<LocalWorkspace>(factory.GetProvider(SolvaVexDebuggerMode.UnderSolvaVex));
            Assert.Throws<InvalidOperationException>(() => factory.GetProvider(SolvaVexDebuggerMode.Warmup));
        }

        [Export(typeof(IStackFrameDocumentInfoProviderSpecific))]
        public class CloudProvider : IStackFrameDocumentInfoProviderSpecific
        {
            public SolvaVexDebuggerMode SupportedModes => SolvaVexDebuggerMode.CloudDebugger;
            public StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame) => null;
            public string DocumentLocalFilePath(StackFrameInfo frame) => "remote";
        }

        [Export(typeof(IWorkspaceProviderSpecific))]
        public class LocalWorkspace : IWorkspaceProviderSpecific
        {
            public SolvaVexDebuggerMode SolvaVexDebuggerMode => SolvaVexDebuggerMode.UnderSolvaVex;
        }

        [Export(typeof(IWorkspaceProviderSpecific))]
        public class CloudWorkspace : IWorkspaceProviderSpecific
        {
            public SolvaVexDebuggerMode SolvaVexDebuggerMode => SolvaVexDebuggerMode.CloudDebugger;
        }
    }
}
