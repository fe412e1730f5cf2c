/*
 * Binds the shared HUD tagger base to TextBackgroundTag for one text view.
 */
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextBackground
{
    internal class TextBackgroundTagger : HudTaggerBase<TextBackgroundTag>
    {
        public TextBackgroundTagger(ITextView view) : base(view) { }
    }
}
