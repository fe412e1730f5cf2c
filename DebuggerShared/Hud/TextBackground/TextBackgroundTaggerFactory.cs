/*
 * Provides background taggers to the editor: one tagger per text view, created through the shared
 * visualization provider base, and only for the view's own buffer.
 */
using System;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextBackground
{
    internal class TextBackgroundTaggerFactory : TextViewVisualizationProvider<TextBackgroundTag>, IViewTaggerProvider
    {
        /// <summary>
        /// Protected, so only subclasses are created, each passing its own key to the base.
        /// </summary>
        protected TextBackgroundTaggerFactory(string key) : base(key)
        {
        }

        protected override ITextViewVisualization<TextBackgroundTag> CreateVisualization(ITextView textView)
        {
            return new TextBackgroundTagger(textView);
        }

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            try
            {
                // A buffer other than the view's own gets null, as does a T the tagger cannot be
                // cast to.
                return (textView.TextBuffer != buffer)
                    ? null
                    : GetOrCreateVisualization(textView) as ITagger<T>;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                return null;
            }
        }
    }
}
