namespace SolvaVex.Infrastructure.Common.Services
{
    using System.ComponentModel.Composition;
    using JetBrains.Annotations;

    /// <summary>
    /// Notifies the implementer of a composition start.
    /// </summary>
    [InheritedExport]
    [UsedImplicitly]
    public interface IStartable
    {
        void Start();

        bool CanWaitForIdle { get; }
    }
}
