using System;

namespace SolvaVex.Infrastructure.Common
{
    public interface IRoslynServicesVSSpecific : IRoslynServices
    {
        /// <summary>
        /// False, for <b>sure</b>, that the given version is not supported.<br />
        /// True, <b>maybe</b>, that the given version is supported. This doesn't mean that all (or any) features of Roslyn that we depend on are supported. It's rather the Roslyn dll version.
        /// </summary>
        bool SupportsVisualStudioVersion(Version version);
    }
}
