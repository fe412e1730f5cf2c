/*
 * Lets an editor drop its usual decorations while an expression is visualized and bring them back
 * afterwards. The abstract worker hides text markers overlapping the syntax node it holds and
 * turns off the current-line highlight for that node's file, remembering how to undo each.
 * ShowDesignMode clears background highlights and undoes both. TextMarkerWrapper hides a marker by
 * collapsing it to an empty span at its start, and shows it by restoring the recorded span.
 * CaretSuppressor, one per text view, hides the caret at the visualized expression's line while
 * the active expression view has focus in that file, and shows it again otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization.Payloads;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    abstract class TextMarkerEmphasizerWorkerBase : ITextMarkerEmphasizerWorker
    {
        /// <summary>
        /// Derived classes must set this before HideVsTextMarkers or HideCurrentLineHighlight run,
        /// since both read it.
        /// </summary>
        protected SyntaxNode _syntaxNodeUnderMarker;
        protected List<TextMarkerWrapper> _hiddenTextMarkers;
        /// <summary>
        /// This is set only when this worker itself turned the highlight off, so restoring never
        /// enables a highlight that was already off.
        /// </summary>
        private Action _restoreLineHighlightAction;
        protected readonly DebugController _debugController;
        private readonly HighlightCurrentLineOption _highlightCurrentLineOption;
        protected CompleteExpressionViewModelRepository _repository;
        private OpenTextViewCollection _openTextViews;
        private TextMarkerHelper _textMarkerHelper;
        protected HighlightCodeLinesBackgroundVisualization _highlightLineOfCodeBackground;

        public abstract void Initialize();

        protected TextMarkerEmphasizerWorkerBase([NotNull] DebugController debugController, [NotNull] CompleteExpressionViewModelRepository repository, OpenTextViewCollection openTextViews, TextMarkerHelper textMarkerHelper, HighlightCodeLinesBackgroundVisualization highlightLineOfCodeBackground)
        {
            _debugController = debugController;
            _repository = repository;
            _openTextViews = openTextViews;
            _textMarkerHelper = textMarkerHelper;
            _highlightLineOfCodeBackground = highlightLineOfCodeBackground;
            _highlightCurrentLineOption = new HighlightCurrentLineOption();
            _hiddenTextMarkers = new List<TextMarkerWrapper>();
        }

        public virtual event EventHandler<EventArgs> TextMarkerRestored;

        protected void ShowDesignMode()
        {
            _highlightLineOfCodeBackground.ClearAll();
            ShowVsTextMarkers();
            RestoreCurrentLineHighlight();
        }

        protected void ShowVsTextMarkers()
        {
            // Markers return to their recorded spans. The event fires only if something was
            // hidden, and clearing the list makes a second call do nothing.
            foreach (var marker in _hiddenTextMarkers)
            {
                marker.Show();
            }

            if (_hiddenTextMarkers.Any())
            {
                TextMarkerRestored(this, EventArgs.Empty);
            }

            _hiddenTextMarkers.Clear();
        }

        protected void HideVsTextMarkers()
        {
            // Returns early while markers are already hidden, so the list from the first call,
            // with its recorded spans, is kept until ShowVsTextMarkers restores it.
            if (_hiddenTextMarkers.Any())
                return;

            // Each wrapper records the marker's current span before it is collapsed, and Show
            // later restores that span.
            _hiddenTextMarkers = _textMarkerHelper.GetTextMarkersOverlappingExpression(_syntaxNodeUnderMarker).Select(m => new TextMarkerWrapper(m)).ToList();

            foreach (var marker in _hiddenTextMarkers)
            {
                marker.Hide();
            }
        }

        protected void HideCurrentLineHighlight()
        {
            // The view is looked up by the node's file path; with no open view there is nothing to
            // hide.
            var view = _openTextViews[_syntaxNodeUnderMarker.SyntaxTree.FilePath];
            if (view == null)
                return;

            // This acts only when the highlight is on; if it was off, no restore action is stored.
            if (view.Options.GetOptionValue(_highlightCurrentLineOption.Key))
            {
                if (view.IsClosed)
                    return;

                view.Options.SetOptionValue(_highlightCurrentLineOption.Key, false);

                // The closure captures the view and checks IsClosed again at restore time, since
                // the view may close between hiding and restoring.
                _restoreLineHighlightAction = () =>
                {
                    if (!view.IsClosed)
                    {
                        view.Options.SetOptionValue(_highlightCurrentLineOption.Key, true);
                    }
                };
            }
        }

        protected void RestoreCurrentLineHighlight()
        {
            if (_restoreLineHighlightAction != null)
            {
                _restoreLineHighlightAction();
                // Clearing the action makes restoring one-shot.
                _restoreLineHighlightAction = null;
            }
        }
    }

    class TextMarkerWrapper
    {
        private readonly IVsTextLineMarker _marker;
        private TextSpan _originalSpan;

        public TextMarkerWrapper(IVsTextLineMarker marker)
        {
            _marker = marker;
            var originalSpan = marker.GetTextSpan();
            _originalSpan = originalSpan;
        }

        public void Hide()
        {
            _marker.ResetSpan(_originalSpan.iStartLine, _originalSpan.iStartIndex, _originalSpan.iStartLine, _originalSpan.iStartIndex);
        }

        public void Show()
        {
            _marker.ResetSpan(_originalSpan.iStartLine, _originalSpan.iStartIndex, _originalSpan.iEndLine, _originalSpan.iEndIndex);
        }
    }

    internal class CaretSuppressor : IDisposable
    {
        private static bool _isRespondingToMouseChange;
        private readonly IWpfTextView _wpfTextView;
        private readonly CompleteExpressionViewModelRepository _repository;
        /// <summary>
        /// A default SnapshotPoint has a null snapshot, so the snapshot comparison in the focus
        /// handler skips the move when no position is recorded.
        /// </summary>
        private SnapshotPoint _lastAttemptedCaretPosition;
        /// <summary>
        /// This is where the caret was parked; a caret change to any other position counts as a
        /// user move and shows the caret again.
        /// </summary>
        private SnapshotPoint _tempPosition;

        public CaretSuppressor(IWpfTextView wpfTextView, CompleteExpressionViewModelRepository repository)
        {
            _wpfTextView = wpfTextView;
            _repository = repository;
            // These subscriptions are removed in OnTextViewClosed, so the handlers stop running
            // for a closed view.
            _repository.ViewModelsUpdated += OnCompleteExpressionViewModelOnFocusChanged;
            VisualStudioEvents.CaretPositionChanged += OnCaretPositionChanged;
            _wpfTextView.Closed += OnTextViewClosed;
        }

        private void OnTextViewClosed(object sender, EventArgs eventArgs)
        {
            _repository.ViewModelsUpdated -= OnCompleteExpressionViewModelOnFocusChanged;
            VisualStudioEvents.CaretPositionChanged -= OnCaretPositionChanged;
            _wpfTextView.Closed -= OnTextViewClosed;
        }

        private void OnCaretPositionChanged(object sender, global::DebuggerShared.ContextActions.CaretPositionEventArgs caretPositionEventArgs)
        {
            try
            {
                var expressionViewModel = _repository.ActiveVisualizationViewModel;
                if (expressionViewModel != null && expressionViewModel.IsInFocus)
                {
                    // The caret reappears only when it moved away from the parked position in the
                    // visualized file, so a user's own caret move overrides the suppression.
                    if (_wpfTextView.Caret.Position.BufferPosition != _tempPosition && !_isRespondingToMouseChange && expressionViewModel.ExpressionBeingVisualized.SyntaxTree.FilePath.IsSameFileName(_wpfTextView.GetFileName()))
                    {
                        _wpfTextView.Caret.IsHidden = false;
                    }
                }
            }
            finally
            {
                // Resetting in finally clears the flag even if the checks above throw.
                _isRespondingToMouseChange = false;
            }
        }

        private void OnCompleteExpressionViewModelOnFocusChanged(object sender, EventArgs eventArgs)
        {
            if (_wpfTextView.IsClosed)
                return;

            var caret = _wpfTextView.Caret;
            var expressionViewModel = _repository.ActiveVisualizationViewModel;
            if (expressionViewModel != null && expressionViewModel.IsInFocus &&
                expressionViewModel.ExpressionBeingVisualized.SyntaxTree.FilePath.IsSameFileName(_wpfTextView.GetFileName()))
            {
                _wpfTextView.Selection.Clear();
                caret.IsHidden = true;
                var point = expressionViewModel.ExpressionBeingVisualized.GetStartLocation();
                var snapshotLine = _wpfTextView.TextSnapshot.GetLineFromLineNumber(point.Line - 1);
                if (caret.Position.BufferPosition != _tempPosition)
                    _lastAttemptedCaretPosition = caret.Position.BufferPosition;
                _tempPosition = snapshotLine.Start;
                caret.MoveTo(_tempPosition);
            }
            else
            {
                // When the view has no focus or shows another file, the caret reappears and both
                // remembered positions reset to default.
                caret.IsHidden = false;
                if (_lastAttemptedCaretPosition.Snapshot == _wpfTextView.TextSnapshot)
                {
                    caret.MoveTo(_lastAttemptedCaretPosition);
                }
                _lastAttemptedCaretPosition = new SnapshotPoint();
                _tempPosition = new SnapshotPoint();
            }
        }

        public void Dispose()
        {
            // Dispose removes only the caret subscription; the repository and Closed handlers are
            // removed in OnTextViewClosed.
            VisualStudioEvents.CaretPositionChanged -= OnCaretPositionChanged;
        }
    }
}
