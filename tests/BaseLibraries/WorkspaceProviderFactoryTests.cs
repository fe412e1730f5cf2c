/*
 * Composes WorkspaceProviderFactory with two test providers, each exporting
 * IWorkspaceProviderSpecific and naming one debugger mode. GetProvider returns the provider whose
 * mode matches the one asked for. Warmup is claimed by neither provider, and asking for it throws
 * an InvalidOperationException.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.BaseLibraries
{
    /// <summary>
    /// The workspace provider is the single one MEF finds for the debugger mode in force.
    /// </summary>
    public class WorkspaceProviderFactoryTests
    {
        [Fact]
        public void WorkspaceProvidersAreChosenByMode()
        {
            var factory = new CompositionContainer(new TypeCatalog(typeof(WorkspaceProviderFactory), typeof(LocalWorkspace), typeof(CloudWorkspace)))
                .GetExportedValue<WorkspaceProviderFactory>();

            Assert.IsType<CloudWorkspace>(factory.GetProvider(SolvaVexDebuggerMode.CloudDebugger));
            Assert.IsType<LocalWorkspace>(factory.GetProvider(SolvaVexDebuggerMode.UnderSolvaVex));
            // Neither provider declares Warmup, so no provider matches it.
            Assert.Throws<InvalidOperationException>(() => factory.GetProvider(SolvaVexDebuggerMode.Warmup));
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
