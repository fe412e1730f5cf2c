/*
 * Concrete HudTaggerBase for classification tags; it is needed because the base constructor is
 * protected.
 */
using DebuggerShared.Hud.TextBackground;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextClassifier
{
    class ClassificationTagger : HudTaggerBase<ClassificationTag>
    {
        public ClassificationTagger(ITextView view) : base(view)
        {
        }
    }
}
