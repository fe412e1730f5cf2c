/*
 * Contract that gives an observable of editor events for a subscriber, which must not be null.
 */
using System;
using JetBrains.Annotations;

namespace DebuggerShared.UI.CodeEditor
{
  public interface IEventStream<TEvent> where TEvent : EditorEventBase
  {
    IObservable<TEvent> AsWeakEventStreamFor([NotNull] object subscriber);
  }
}
