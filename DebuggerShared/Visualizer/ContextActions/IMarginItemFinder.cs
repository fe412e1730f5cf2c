using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>
    /// Finds the quick-actions margin item shown at a line of an editor (the margin host exports it).
    /// </summary>
    public interface IMarginItemFinder
    {
        ContextActionsViewModel GetMarginItemViewModel(IVsTextView activeCodeView, int caretLine);

        ContextActionsViewModel GetMarginItemViewModel(IWpfTextView activeWpfCodeView, int caretLine);
    }
}
