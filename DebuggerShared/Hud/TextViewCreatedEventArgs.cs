/*
 * Carries the newly created view to ViewCreated subscribers; the view is set once in the
 * constructor.
 */
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud
{
    public class TextViewCreatedEventArgs
    {
        public TextViewCreatedEventArgs(IWpfTextView textView)
        {
            TextView = textView;
        }

        public IWpfTextView TextView { get; private set; }
    }
}
