/*
 * For each text view whose buffer matches the provider's content type, creates a controller
 * subscribed to that view's EditorKeyEvent stream on the shared EditorEventAggregator. For each
 * key event the controller works out its kind and then, using the completion broker and the
 * strategy, dismisses, commits, filters or triggers a completion session. It then publishes an
 * IntellisenseSessionEventData for the same key. The subscription is held weakly on the controller
 * and is disposed by Detach.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Gives each view of an editor content type a controller that turns the editor's key events into
    /// completion sessions as its strategy decides, and republishes each key event as an
    /// <see cref="IntellisenseSessionEventData"/> for the editor's owner, followed by a SessionEnd one when
    /// a key down ends the completion session or arrives with none open.
    /// </summary>
    public abstract class EditorIntellisenseControllerProviderBase : IIntellisenseControllerProvider
    {
        private readonly DefaultEditorIntellisenseControllerStrategy _strategy;
        private readonly EditorContentType _contentType;

        protected EditorIntellisenseControllerProviderBase(DefaultEditorIntellisenseControllerStrategy strategy, EditorContentType contentType)
        {
            _strategy = strategy;
            _contentType = contentType;
        }

        /// <summary>
        /// Both imports are filled by MEF after construction, and TryCreateIntellisenseController
        /// passes them to each controller.
        /// </summary>
        [Import]
        protected ICompletionBroker CompletionBroker { get; set; }

        [Import]
        protected EditorEventAggregator EventAggregator { get; set; }

        public IIntellisenseController TryCreateIntellisenseController(ITextView textView, IList<ITextBuffer> subjectBuffers)
        {
            // Views of any other content type get no controller from this provider.
            if (!textView.TextBuffer.ContentType.IsOfType(_contentType.TypeName))
            {
                return null;
            }
            return new EditorIntellisenseController(textView, CompletionBroker, EventAggregator, _strategy);
        }

        private sealed class EditorIntellisenseController : IIntellisenseController
        {
            private readonly ICompletionBroker _broker;
            private readonly EditorEventAggregator _eventAggregator;
            private readonly DefaultEditorIntellisenseControllerStrategy _strategy;
            private ITextView _textView;
            private IDisposable _subscription;

            public EditorIntellisenseController(ITextView textView, ICompletionBroker broker, EditorEventAggregator eventAggregator, DefaultEditorIntellisenseControllerStrategy strategy)
            {
                _textView = textView;
                _broker = broker;
                _eventAggregator = eventAggregator;
                _strategy = strategy;
                // The stream holds this controller weakly, so delivery ends at the first event
                // after the controller has been collected.
                _subscription = eventAggregator.GetEvent<EditorKeyEvent>(textView).AsWeakEventStreamFor(this).Subscribe(OnKeyEvent);
            }

            private void OnKeyEvent(EditorKeyEvent keyEvent)
            {
                // Events this controller publishes return through the same stream; returning here
                // keeps them from being handled and republished again.
                if (keyEvent is IntellisenseSessionEventData)
                {
                    return;
                }
                // Any event that is none of the three named types is treated as KeyUp.
                var kind = keyEvent is EditorPreviewKeyDownEvent ? IntellisenseSessionEventData.Kind.PreviewKeyDown
                    : keyEvent is EditorPreviewKeyUpEvent ? IntellisenseSessionEventData.Kind.PreviewKeyUp
                    : keyEvent is EditorKeyDownEvent ? IntellisenseSessionEventData.Kind.KeyDown
                    : IntellisenseSessionEventData.Kind.KeyUp;
                // Records whether a session was active before this key is handled.
                var sessionData = new IntellisenseSessionEventData(keyEvent, _broker.IsCompletionActive(_textView), kind);

                // Dismiss and commit happen on PreviewKeyDown, before the key goes on to the view,
                // so an unhandled commit character such as '.' is typed after the inserted item.
                if (kind == IntellisenseSessionEventData.Kind.PreviewKeyDown && sessionData.HasActiveCompletionSession)
                {
                    // Only the view's first session is acted on.
                    var session = _broker.GetSessions(_textView).First();
                    if (keyEvent.Key == Key.Escape)
                    {
                        session.Dismiss();
                        // Marking Escape handled keeps it from going on to the view.
                        keyEvent.Handled = true;
                    }
                    else if (_strategy.ShouldCommitCompletion(sessionData))
                    {
                        // With no item selected, the commit key dismisses the session instead and
                        // is left unhandled, so the view receives it as ordinary input.
                        if (session.SelectedCompletionSet != null && session.SelectedCompletionSet.SelectionStatus.IsSelected)
                        {
                            session.Commit();
                            // By default only Tab and Enter are swallowed; punctuation keys pass
                            // through to the buffer.
                            keyEvent.Handled = _strategy.IsCompletionCommitHandled(sessionData);
                        }
                        else
                        {
                            session.Dismiss();
                        }
                    }
                }
                else if (kind == IntellisenseSessionEventData.Kind.KeyUp)
                {
                    // Filtering and triggering wait for KeyUp, after the key down for the same
                    // keystroke has been handled.
                    if (sessionData.HasActiveCompletionSession)
                    {
                        _broker.GetSessions(_textView).First().Filter();
                    }
                    else if (_strategy.ShouldTriggerCompletion(sessionData, _textView))
                    {
                        _broker.TriggerCompletion(_textView);
                    }
                }

                // Checked after the handling above: true when this PreviewKeyDown dismissed or
                // committed the session, or arrived with no session open. Example: Enter commits,
                // so IsCompletionActive becomes false, and subscribers receive the PreviewKeyDown
                // event followed by a SessionEnd event.
                var sessionEnded = kind == IntellisenseSessionEventData.Kind.PreviewKeyDown && !_broker.IsCompletionActive(_textView);
                _eventAggregator.Publish(sessionData);
                if (sessionEnded)
                {
                    // SessionEnd carries the same key and reports no active session.
                    _eventAggregator.Publish(new IntellisenseSessionEventData(keyEvent, false, IntellisenseSessionEventData.Kind.SessionEnd));
                }
            }

            public void Detach(ITextView textView)
            {
                // Ignores views this controller was not created for.
                if (_textView != textView)
                {
                    return;
                }
                // Disposing stops key events from arriving, and clearing _textView drops the
                // controller's reference to the view.
                _subscription?.Dispose();
                _subscription = null;
                _textView = null;
            }

            public void ConnectSubjectBuffer(ITextBuffer subjectBuffer)
            {
            }

            public void DisconnectSubjectBuffer(ITextBuffer subjectBuffer)
            {
            }
        }
    }
}
