using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Hands the editors' key and IntelliSense events from the key processors and IntelliSense
    /// controllers to whoever listens to one text view.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EditorEventAggregator
    {
        private readonly Subject<EditorEventBase> _events = new Subject<EditorEventBase>();

        public void Publish<TEvent>([NotNull] TEvent editorEvent) where TEvent : EditorEventBase
        {
            if (editorEvent == null)
            {
                throw new ArgumentNullException("editorEvent");
            }
            _events.OnNext(editorEvent);
        }

        public IEventStream<TEvent> GetEvent<TEvent>(ITextView forTextView) where TEvent : EditorEventBase
        {
            return new EventStream<TEvent>(_events.OfType<TEvent>().Where(e => e.RelatedTextView == forTextView));
        }

        private class EventStream<TEvent> : IEventStream<TEvent> where TEvent : EditorEventBase
        {
            private readonly IObservable<TEvent> _events;

            public EventStream(IObservable<TEvent> events)
            {
                _events = events;
            }

            /// <summary>
            /// The stream holds the subscriber weakly: it ends once the subscriber is collected.
            /// </summary>
            public IObservable<TEvent> AsWeakEventStreamFor(object subscriber)
            {
                if (subscriber == null)
                {
                    throw new ArgumentNullException("subscriber");
                }
                var weakSubscriber = new WeakReference(subscriber);
                return _events.TakeWhile(_ => weakSubscriber.IsAlive);
            }
        }
    }
}

namespace DebuggerShared.UI.CodeEditor
{
    public static class EditorEventAggregatorExtensions
    {
        /// <summary>
        /// The IntelliSense key events of one editor's text view, for as long as the view lives.
        /// </summary>
        public static IObservable<IntellisenseSessionEventData> GetIntellisenseSessionEvents(this ITextView textView)
        {
            return Services.VisualStudioServices.ComponentModel.GetService<EditorEventAggregator>()
                .GetEvent<IntellisenseSessionEventData>(textView).AsWeakEventStreamFor(textView);
        }
    }
}
