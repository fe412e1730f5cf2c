using System;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// VisualizerShared's constructor starts every IStartable MEF hands to StartableServicesHandler
    /// (those that can wait for idle go to the dispatcher); the package's Dispose disposes them.
    /// </summary>
    public class StartableServicesTests
    {
        [Fact]
        public void EveryServiceStartsOnceAndTheDisposableOnesAreDisposed()
        {
            var plain = new Service();
            var disposable = new DisposableService();
            var handler = new StartableServicesHandler(new IStartable[] { plain, disposable });

            handler.StartServices();
            handler.Dispose();

            Assert.Equal(1, plain.Starts);
            Assert.Equal(1, disposable.Starts);
            Assert.True(disposable.Disposed);
        }

        private class Service : IStartable
        {
            public int Starts { get; private set; }

            public bool CanWaitForIdle => false;

            public void Start()
            {
                Starts++;
            }
        }

        private class DisposableService : Service, IDisposable
        {
            public bool Disposed { get; private set; }

            public void Dispose()
            {
                Disposed = true;
            }
        }
    }
}
