/*
 * Exposes a pending trace message count and an event that fires when it changes.
 */
using System;

namespace DebuggerShared.UI
{
  public interface IVisibleTraceMessageCounter
  {
    event EventHandler<EventArgs> PendingMessageCountChanged;

    int PendingMessageCount { get; }
  }
}
