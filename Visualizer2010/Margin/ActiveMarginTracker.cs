/*
 * Tracks which editor view's quick-action margin is active by listening for document-window focus.
 * It activates the focused view's MarginController and deactivates the one held before it, so this
 * tracker keeps at most one controller active. A Closed handler on each focused view clears that
 * state when the active view goes away. IsMarginItemVisible reports whether a controller is
 * currently held, and Dispose removes the focus subscription.
 */
#region using

using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using Microsoft.VisualStudio.Text.Editor;

#endregion

namespace Visualizer2010.Margin
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ActiveMarginTracker : IDisposable
    {
        /// <summary>
        /// Controller currently activated; null when the focused view has no margin, or after the
        /// active view closed.
        /// </summary>
        private MarginController _activeMarginController;
        private ITextView _activeTextView;

        public ActiveMarginTracker()
        {
            // Static event subscription; Dispose is the only place it is removed.
            VisualStudioEvents.DocumentWindowFocused += OnDocumentWindowFocused;
        }


        public bool IsMarginItemVisible => _activeMarginController != null;

        private void OnDocumentWindowFocused(object sender, DocumentWindowArgs e)
        {
            // Each ?. yields null when a step finds nothing, so a focused window without a text
            // view returns early and leaves the current margin state unchanged.
            var textView = e.Frame.SafeGetTextView()?.GetTextViewHost()?.TextView;
            if (textView == null)
                return;

            // Removing before adding keeps exactly one handler attached, however often the same
            // view regains focus.
            textView.Closed -= OnTextViewClosed;
            textView.Closed += OnTextViewClosed;

            var controller = QuickActionMarginProvider.GetController(textView);
            // Refocusing the same view does nothing, so Activate is not called twice on one
            // controller.
            if (controller == _activeMarginController) return;

            DeactivateMargin();

            _activeMarginController = controller;
            _activeTextView = textView;
            // The controller may be null for a view without a margin; then only the previous one
            // has been deactivated.
            _activeMarginController?.Activate();
        }

        private void OnTextViewClosed(object sender, EventArgs e)
        {
            var textView = sender as ITextView;
            if (textView != null)
                textView.Closed -= OnTextViewClosed;
            // Closing a view other than the active one only detaches the handler.
            if (textView != null && textView == _activeTextView)
            {
                DeactivateMargin();
                _activeTextView = null;
            }
        }

        private void DeactivateMargin()
        {
            if (_activeMarginController != null)
            {
                _activeMarginController.Deactivate();
                _activeMarginController = null;
            }
        }

        public void Dispose()
        {
            VisualStudioEvents.DocumentWindowFocused -= OnDocumentWindowFocused;
        }
    }
}
