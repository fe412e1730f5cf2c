using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods.IVsTextViewEx
{
    public static class IVsTextViewHostExtensions
    {
        public static IWpfTextViewHost GetTextViewHost(this IVsTextView view)
        {
            return IVsTextViewVirtualExtension.GetTextViewHost(view);
        }
    }
}
