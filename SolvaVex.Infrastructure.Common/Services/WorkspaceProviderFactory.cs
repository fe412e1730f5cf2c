/*
 * Shared MEF part that collects every IWorkspaceProviderSpecific export and returns the one
 * registered for a requested debugger mode.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SolvaVex.Infrastructure.Common.Services
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WorkspaceProviderFactory
    {
        private readonly IEnumerable<IWorkspaceProviderSpecific> _providers;

        [ImportingConstructor]
        public WorkspaceProviderFactory(
            [ImportMany] IEnumerable<IWorkspaceProviderSpecific> providers)
        {
            // The imports are copied into a list once, so each lookup searches the same fixed set.
            _providers = providers.ToList();
        }

        public IWorkspaceProvider GetProvider(SolvaVexDebuggerMode mode)
        {
            // Compares modes exactly, not by flag as the stack-frame proxy does. Single throws
            // when no provider or more than one provider matches.
            return _providers.Single(p => p.SolvaVexDebuggerMode == mode);
        }
    }
}
