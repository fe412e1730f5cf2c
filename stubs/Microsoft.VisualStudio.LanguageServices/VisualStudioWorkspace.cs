// A stand-in for Visual Studio's VisualStudioWorkspace (Microsoft.VisualStudio.LanguageServices),
// which NuGet doesn't serve. The host is not rebuilt: this is a plain Roslyn workspace that
// Visual Studio would fill with the open solution. Every instance is remembered so that an
// editor buffer can be matched to its documents (see GetRelatedDocuments).
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host;

namespace Microsoft.VisualStudio.LanguageServices
{
    public abstract class VisualStudioWorkspace : Workspace
    {
        private static readonly List<VisualStudioWorkspace> Instances = new List<VisualStudioWorkspace>();

        protected VisualStudioWorkspace(HostServices hostServices) : base(hostServices, WorkspaceKind.Host)
        {
            lock (Instances)
            {
                Instances.Add(this);
            }
        }

        internal static IEnumerable<VisualStudioWorkspace> All
        {
            get
            {
                lock (Instances)
                {
                    return Instances.ToArray();
                }
            }
        }
    }
}
