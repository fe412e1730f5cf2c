/*
 * Exports a single shared IStarsChangedObserver through MEF whose StarsChanged event is never
 * raised, so subscribers receive no notifications.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace DebuggerShared.Services
{
    [Export(typeof(IStarsChangedObserver))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DummyStarsChangedObserver : IStarsChangedObserver
    {
        [ImportingConstructor]
        public DummyStarsChangedObserver()
        {
        }

        public event EventHandler<StarsChangedEventArgs> StarsChanged;
    }
}
