/*
 * Finds the margin item on a caret line for either an IVsTextView or an IWpfTextView. It fetches
 * the MarginController stored on the view and asks it for the item at that line. The result is
 * null when the view has no controller or the item is not a ContextActionsViewModel.
 */
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using System.ComponentModel.Composition;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text.Editor;

namespace Visualizer2010.Margin
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMarginItemFinder))]
    public class MarginItemFinder : IMarginItemFinder
    {
        public ContextActionsViewModel GetMarginItemViewModel(IVsTextView activeCodeView, int caretLine)
        {
            // The IVsTextView is first converted to its host's WPF text view, because the
            // controller is stored in that view's properties.
            var controller = QuickActionMarginProvider.GetController(activeCodeView.GetTextViewHost().TextView);
            return controller?.GetMarginItemAtLine(caretLine) as ContextActionsViewModel;
        }

        public ContextActionsViewModel GetMarginItemViewModel(IWpfTextView activeWpfCodeView, int caretLine)
        {
            var controller = QuickActionMarginProvider.GetController(activeWpfCodeView);
            return controller?.GetMarginItemAtLine(caretLine) as ContextActionsViewModel;
        }

       
    }
}
