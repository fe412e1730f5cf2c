/*
 * Gives the editor one inter-line panel tagger per text view, created or reused through the base
 * class, while subclasses supply only the key.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using DataValueSharedInterfaces;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud.InterLine
{

public abstract class InterLineHudTaggerProvider : TextViewVisualizationProvider<InterLineAdornmentTag>, IViewTaggerProvider
{
    protected InterLineHudTaggerProvider(string key)
        : base(key)
    {
    }

    public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
    {
        try
        {
            // Only the view's top buffer gets a tagger. Other buffers, a T the tagger can't serve
            // (the cast then gives null), and any error all yield null.
            return textView.TextBuffer == buffer ? GetOrCreateVisualization(textView) as ITagger<T> : null;
        }
        catch (Exception e)
        {
            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            return null;
        }
    }

    protected override ITextViewVisualization<InterLineAdornmentTag> CreateVisualization(ITextView textView)
    {
        return new InterLineHudAdornmentTagger(textView);
    }
}

}
