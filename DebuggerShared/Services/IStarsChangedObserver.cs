/*
 * Observer contract exposing one event that carries StarsChangedEventArgs to subscribers.
 */
using System;

namespace DebuggerShared.Services
{
    public interface IStarsChangedObserver
    {
        event EventHandler<StarsChangedEventArgs> StarsChanged;
    }
}
