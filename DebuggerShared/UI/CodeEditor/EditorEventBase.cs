using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// An event of one of the extension's editors, published through <see cref="EditorEventAggregator"/>.
    /// </summary>
    public abstract class EditorEventBase
    {
        protected EditorEventBase(ITextView relatedTextView)
        {
            RelatedTextView = relatedTextView;
        }

        public ITextView RelatedTextView { get; private set; }
    }
}
