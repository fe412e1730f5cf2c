/*
 * Acts as the editor's view tagger provider and as HudVisualization's per-view provider, handing
 * the same per-view ClassificationTagger to both. Because the instance is shared, spans added
 * through Visualize show up in the editor, which asks that same tagger for tags. Subclasses supply
 * the property key and the classification type.
 */
using System;
using DebuggerShared.Extension_Methods;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextClassifier
{
    public abstract class TextClassifierProvider :
        TextViewVisualizationProvider<ClassificationTag>, IViewTaggerProvider
    {
        public IClassificationType ClassificationType { get; private set; }

        protected TextClassifierProvider(string key, IClassificationType classificationType) : base(
            key)
        {
            ClassificationType = classificationType;
        }

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            try
            {
                // Only the view's top-level buffer gets a tagger; any other buffer gets null. The
                // as cast also yields null for tag types this tagger cannot supply.
                return textView.TextBuffer != buffer
                           ? null
                           : GetOrCreateVisualization(textView) as ITagger<T>;
            }
            catch (Exception e)
            {
                // On failure the view is left without this highlighting, and the error is logged
                // without any UI.
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                return null;
            }
        }

        protected override ITextViewVisualization<ClassificationTag> CreateVisualization(ITextView textView)
        {
            return new ClassificationTagger(textView);
        }
    }
}
