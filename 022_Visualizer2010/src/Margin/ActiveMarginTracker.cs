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
        private MarginController _activeMarginController;

        public ActiveMarginTracker()
        {
            VisualStudioEvents.DocumentWindowFocused += OnDocumentWindowFocused;
        }


        public bool IsMarginItemVisible => _activeMarginController != null;

        private void OnDocumentWindowFocused(object sender, DocumentWindowArgs e)
        {
            var textView = e.Frame.SafeGetTextView()?.GetTextViewHost()?.TextView;
            if (textView == null)
                return;

            textView.Closed += (o, args) =>
            {
                DeactivateMargin();
            };

            var controller = QuickActionMarginProvider.GetController(textView);
            if (controller == _activeMarginController) return;

            DeactivateMargin();

            _activeMarginController = controller;
            _activeMarginController?.Activate();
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
