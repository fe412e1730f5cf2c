namespace SolvaVex.Infrastructure.Common.Services
{
    public interface IWorkspaceProvider
    {
    }

    /// <summary>
    /// A workspace provider for one debugger mode; WorkspaceProviderFactory picks it by that mode.
    /// </summary>
    public interface IWorkspaceProviderSpecific : IWorkspaceProvider
    {
        SolvaVexDebuggerMode SolvaVexDebuggerMode { get; }
    }
}
