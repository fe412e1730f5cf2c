using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Listener for text buffer changes
    /// </summary>
    [Export]
    [Export(typeof(IWpfTextViewConnectionListener))]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    public class BufferChangedListener : IWpfTextViewConnectionListener
    {
        /// <summary>
        /// Occurs when buffer changed
        /// </summary>
        public event EventHandler<BufferEventArgs> BufferChanged = (_, __) => { };
        /// <summary>
        /// Occurs when a buffer is connected to a document
        /// </summary>
        public event EventHandler<BufferEventArgs> BufferConnectedToDocument = (_, __) => { };
        /// <summary>
        /// Gets called when subject buffers are connected.
        /// </summary>
        /// <param name="textView"></param>
        /// <param name="reason"></param>
        /// <param name="subjectBuffers"></param>
        public virtual void SubjectBuffersConnected(IWpfTextView textView, ConnectionReason reason, Collection<ITextBuffer> subjectBuffers)
        {
            try
            {
                foreach (ITextBuffer buffer in subjectBuffers)
                {
                    buffer.Changed += OnBufferChanged;
                    // this happens when the text-view panel launches, we raise the buffer changed event to force update of annotations because the datatips were missing on the first run.
                    RaiseEvent(buffer, BufferConnectedToDocument);
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        private void RaiseEvent(ITextBuffer buffer, EventHandler<BufferEventArgs> eventToRaise)
        {
            try
            {
                ITextDocument textDocument = GetTextDocument(buffer);
                if (textDocument != null)
                {
                    eventToRaise(this, new BufferEventArgs(textDocument.FilePath));
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error occured OnBufferChanged", e);
            }

        }

        /// <summary>
        /// Gets called when subject buffers are disconnect.
        /// </summary>
        /// <param name="textView"></param>
        /// <param name="reason"></param>
        /// <param name="subjectBuffers"></param>
        public virtual void SubjectBuffersDisconnected(IWpfTextView textView, ConnectionReason reason, Collection<ITextBuffer> subjectBuffers)
        {
            try
            {
                foreach (ITextBuffer buffer in subjectBuffers)
                {
                    buffer.Changed -= OnBufferChanged;
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        /// <summary>
        /// Gets called when the buffer changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBufferChanged(object sender, Microsoft.VisualStudio.Text.TextContentChangedEventArgs e)
        {
            RaiseEvent((ITextBuffer)sender, BufferChanged);
        }

        /// <summary>
        /// Gets the text document
        /// </summary>
        /// <param name="textBuffer"></param>
        /// <returns></returns>
        private static ITextDocument GetTextDocument(ITextBuffer textBuffer)
        {
            ITextDocument textDocument;
            textBuffer.Properties.TryGetProperty(typeof(ITextDocument), out textDocument);
            return textDocument;
        }
    }

    /// <summary>
    /// Buffer event args
    /// </summary>
    public class BufferEventArgs
    {
        public BufferEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// The file path that contains the buffer changes
        /// </summary>
        public string FilePath { get; private set; }
    }
}
