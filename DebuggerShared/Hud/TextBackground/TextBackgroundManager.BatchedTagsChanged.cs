using System;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextBackground
{
    internal partial class TextBackgroundManager
    {
        /// <summary>
        /// Redraws the backgrounds of the lines whose tags changed; while the view lays out its
        /// lines, the coming layout draws them instead.
        /// </summary>
        private void HandleBatchedTagsChanged(object sender, BatchedTagsChangedEventArgs e)
        {
            try
            {
                if (_view.IsClosed || _view.InLayout)
                {
                    return;
                }
                foreach (var span in e.Spans.SelectMany(GetSnapshotSpans))
                {
                    ClearInvalidatedAdornments(span);
                    DrawAdornments(_view.TextViewLines.GetTextViewLinesIntersectingSpan(span));
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Tags changed failed", ex);
            }
        }
    }
}
