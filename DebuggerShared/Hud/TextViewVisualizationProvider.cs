/*
 * Keeps one visualization per text view and key by storing it in the view's property bag, so
 * repeated calls for the same view return the object made on the first call.
 */
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud
{
    public abstract class TextViewVisualizationProvider<TPayload>
    {
        /// <summary>
        /// Property-bag key; providers built with the same key would share one visualization per
        /// view.
        /// </summary>
        private readonly string _key;
        protected TextViewVisualizationProvider(string key)
        {
            _key = key;
        }

        public ITextViewVisualization<TPayload> GetOrCreateVisualization(ITextView textView)
        {
            return textView.Properties.GetOrCreateSingletonProperty(_key,
                () => CreateVisualization(textView));
        }

        protected abstract ITextViewVisualization<TPayload> CreateVisualization(ITextView textView);
    }
}
