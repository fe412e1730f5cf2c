/*
 * Keeps a text view's margin of quick-action glyphs in step with the editor and with the
 * visualization controller. Settings, trial-data, debug-mode and view-close events stay subscribed
 * for the controller's whole life. Context-action, layout and buffer events are subscribed only
 * between Activate and Deactivate. Items arrive from the visualization controller for one-based
 * line spans and are merged into the view model. Each glyph's top, visibility and icon are then
 * recomputed against the current viewport. Buffer edits are debounced before providers are told
 * which lines are visible, and closing the view disposes the controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DebuggerShared;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.License;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

namespace Visualizer2010.Margin
{
    public class MarginController : IDisposable
    {
        private readonly IWpfTextView _textView;
        private readonly QuickActionMargin _margin;
        private readonly ITrialData _trialData;
        private readonly ContextActionsVisualizationController _visualizationController;
        private ElviRioSettings _elviRioSettings;
        private bool _isEnabled;
        /// <summary>
        /// Debounce window for buffer edits: each new edit inside it restarts the wait, so
        /// providers are notified once, 350 ms after the last edit of a burst.
        /// </summary>
        readonly TimeSpan _notificationDelay = TimeSpan.FromMilliseconds(350);

        /// <summary>
        /// Pending debounced notification, or null when none is pending.
        /// </summary>
        DelayedActionRunner _bufferChangedNotificationAction;

        public MarginController(IWpfTextView textView, QuickActionMargin margin, ITrialData trialData, ContextActionsVisualizationController visualizationController)
        {
            _textView = textView;
            _margin = margin;
            _trialData = trialData;
            _visualizationController = visualizationController;
            Initialize();
        }

        /// <summary>
        /// Returns the first item whose one-based line matches, or null when that line has no item.
        /// </summary>
        public MarginItemViewModel GetMarginItemAtLine(int line)
        {
            return ViewModel.MarginItems.FirstOrDefault(item => item.LineNumberOneBased == line);
        }

        void Initialize()
        {
            // The enabled state and margin width are set from the toggle before any handler is
            // attached; the redraw in the setter returns early unless the view model is already
            // active.
            _elviRioSettings = ElviRioSettings.Default;
            HandleSettingsChanged();
            // Settings and trial data share one handler because the enabled state is re-read from
            // the feature toggle whichever property changed.
            _elviRioSettings.PropertyChanged += OnSettingsChanged;
            _trialData.PropertyChanged += OnSettingsChanged;
            _visualizationController.DebugModeChanged += OnDebugModeChanged;
            _textView.Closed += OnTextViewClosed;
        }

        void OnDebugModeChanged(object sender, EventArgs eventArgs)
        {
            // Icons and hidden flags depend on the Visual Studio mode, so a mode switch needs a
            // full redraw while active.
            if (ViewModel.IsActive)
            {
                RedrawGlyphs();
            }
        }

        public void Dispose()
        {
            // Deactivate runs first so the per-activation handlers and items are gone before the
            // lifetime subscriptions are removed.
            Deactivate();
            _elviRioSettings.PropertyChanged -= OnSettingsChanged;
            _trialData.PropertyChanged -= OnSettingsChanged;
            _visualizationController.DebugModeChanged -= OnDebugModeChanged;
            _textView.Closed -= OnTextViewClosed;
        }

        internal void Activate()
        {
            try
            {
                // Makes repeated calls harmless, so handlers are never attached twice, and keeps a
                // disabled view inactive.
                if (ViewModel.IsActive || !IsEnabled)
                {
                    return;
                }
                // Set before filling the items because RedrawGlyphs does nothing while inactive.
                ViewModel.IsActive = true;
                _visualizationController.ContextActionsChanged += OnContextActionsChanged;
                _textView.LayoutChanged += TextViewOnLayoutChanged;
                _textView.TextBuffer.Changed += OnTextBufferChanged;
                // Initial fill for the lines currently on screen.
                UpdateMarginItems(GetVisibleLineSpanCollection());
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while activating view", e);
            }
        }

        internal void Deactivate()
        {
            try
            {
                // There is no guard, so this also runs when already inactive; removing a handler
                // that was never attached leaves the event unchanged.
                ViewModel.IsActive = false;
                ViewModel.MarginItems.Clear();
                _visualizationController.ContextActionsChanged -= OnContextActionsChanged;
                _textView.LayoutChanged -= TextViewOnLayoutChanged;
                _textView.TextBuffer.Changed -= OnTextBufferChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while dectivating view", e);
            }
        }

        void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                HandleSettingsChanged();
            }
            catch (Exception ev)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle OnSettingsChanged", ev);
            }
        }

        void HandleSettingsChanged()
        {
            // The toggle is static, so every controller reads the same enabled state.
            IsEnabled = _marginItemsFeatureToggle.IsEnabled;
        }

        bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                // A width of 20 shows the margin and 0 collapses it; the setter redraws on every
                // assignment, even when the value is unchanged.
                _margin.Width = _isEnabled ? 20 : 0;
                RedrawGlyphs();
            }
        }

        void OnContextActionsChanged(object sender, MarginItemsChangedEventArgs e)
        {
            try
            {
                // Change events come for any document, so only those whose path names this view's
                // file are applied.
                if (!e.FullPath.IsSameFileName(GetDocumentFullPath()) || !IsEnabled)
                {
                    return;
                }
                UpdateMarginItems(e.AffectedLines);
            }
            catch (Exception ev)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to update ContextActions", ev);
            }

        }

        void UpdateMarginItems(NormalizedLineSpanCollection affectedLinesCollection)
        {
            Predicate<ContextActionsViewModel> removalPredicate = mi => affectedLinesCollection.Any(s => s.Contains(mi.LineNumberOneBased));
            var itemsToAdd =
                _visualizationController.GetMarginItems(GetDocumentFullPath(), affectedLinesCollection)
                    .ToList();
            UpdateMarginItems(removalPredicate, itemsToAdd);
        }

        void UpdateMarginItems(Predicate<ContextActionsViewModel> removalPredicate, List<ContextActionsViewModel> itemsToAdd)
        {
            // Removal comes before adding so that new items for the same lines are not removed
            // again.
            var numberOfItemsRemoved = ViewModel.MarginItems.RemoveWhere(removalPredicate.Invoke);
            ViewModel.MarginItems.AddRange(itemsToAdd);
            // A changed item set needs a full redraw of visibility and icons; otherwise only
            // positions may have moved.
            if (numberOfItemsRemoved > 0 || itemsToAdd.Any())
            {
                RedrawGlyphs();
            }
            else
            {
                RepositionGlyphs();                
            }
        }

        void RepositionGlyphs()
        {
            foreach (var marginItem in ViewModel.MarginItems)
            {
                marginItem.Top = CalculateTop(marginItem.LineNumberZeroBased);
            }
        }

        string GetDocumentFullPath()
        {
            return VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(_textView).GetFullPath();
        }

        void TextViewOnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            try
            {
                if (!IsEnabled)
                {
                    return;
                }
                // Layouts caused by an edit are skipped; edits reach providers through the
                // debounced buffer path instead.
                if (e.NewViewState.EditSnapshot.Version != e.OldViewState.EditSnapshot.Version)
                {
                    return;
                }
                // With no vertical scroll, no line has entered or left the view.
                if (e.IsVerticalScrollSameAsBefore())
                {
                    return;
                }
                var notNormalizedlineSpanCollection =
                    new NormalizedLineSpanCollection(e.NewOrReformattedLines
                        .Where(line => ViewModel.MarginItems.All(ei => ei.LineNumberZeroBased != line.GetLineNumberZeroBased()))
                        .Select(line => new Span(line.GetLineNumberOneBased(), 1)));
                var newItems = _visualizationController.GetMarginItems(GetDocumentFullPath(), notNormalizedlineSpanCollection);
                // Items whose line scrolled out of view are dropped, and visible ones are kept.
                Predicate<ContextActionsViewModel> removalPredicate = mi => !IsLineCurrentlyVisible(mi.LineNumberZeroBased);
                UpdateMarginItems(removalPredicate, newItems.ToList());
            }
            catch (Exception ev)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle TextView.LayoutChanged", ev);
            }
        }

        void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            try
            {
                // Cancelling the pending run means only the last edit in a burst triggers a
                // notification.
                if (_bufferChangedNotificationAction != null)
                {
                    _bufferChangedNotificationAction.Cancel();
                }
                _bufferChangedNotificationAction = DelayedActionRunner.Run(_notificationDelay, () =>
                {
                    // Cleared first so a later edit does not try to cancel an action that is
                    // already running.
                    _bufferChangedNotificationAction = null;
                    NotifyBufferChanged();
                });
            }
            catch (Exception ev)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle TextView.Buffer.Changed", ev);
            }
        }

        void NotifyBufferChanged()
        {
            _visualizationController.NotifyProvidersBufferChanged(GetDocumentFullPath(), GetVisibleLineSpanCollection());
        }

        NormalizedLineSpanCollection GetVisibleLineSpanCollection()
        {
            return new NormalizedLineSpanCollection(_textView.GetVisibleSnapshotSpans().Select(s =>
            {
                var visibleStartLine = _textView.TextSnapshot.GetLineNumberFromPosition(s.Start.Position);
                var visibleEndLine = _textView.TextSnapshot.GetLineNumberFromPosition(s.End.Position);
                return new Span(visibleStartLine + 1, visibleEndLine - visibleStartLine + 1);
            }));
        }

        private void OnTextViewClosed(object sender, EventArgs eventArgs)
        {
            try
            {
                Dispose();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle TextView.Closed", e);
            }
        }

        bool IsLineCurrentlyVisible(int lineNumberZeroBased)
        {
            // Lines outside the current snapshot, such as lines removed by an edit, count as not
            // visible, so their items are dropped.
            if (lineNumberZeroBased < 0 || lineNumberZeroBased >= _textView.TextSnapshot.LineCount)
            {
                return false;
            }
            // A zero-length span at the line start tests whether that start lies within the
            // formatted view lines.
            return _textView.TextViewLines.IntersectsBufferSpan(new SnapshotSpan(_textView.TextSnapshot.GetLineFromLineNumber(lineNumberZeroBased).Start, 0));
        }

        void RedrawGlyphs()
        {
            if (!IsEnabled || !ViewModel.IsActive)
            {
                return;
            }

            foreach (var marginItem in ViewModel.MarginItems) 
            {
                var top = CalculateTop(marginItem.LineNumberZeroBased);
                // Hidden when no top could be computed, or when the item's AvailableInModes flags
                // share no bit with the current mode.
                marginItem.IsHidden = !IsEnabled || Double.IsNaN(top) || !((_visualizationController.VisualStudioMode & marginItem.AvailableInModes) != 0);
                marginItem.Top = top;
                marginItem.Height = double.NaN;
                // Picks the icon variant for the current mode on every redraw.
                marginItem.IconUri = marginItem.GetEmphasizedIcon(_visualizationController.VisualStudioMode);
            }
        }

        private double CalculateTop(int lineNumber)
        {
            // NaN is the signal RedrawGlyphs uses to hide an item.
            if (lineNumber < 0 || lineNumber >= _textView.TextSnapshot.LineCount)
            {
                return double.NaN;
            }
            var snapshotLine = _textView.TextSnapshot.GetLineFromLineNumber(lineNumber);
            if (snapshotLine == null)
            {
                return double.NaN;
            }
            //Gets the text-view line for a certain position
            var textViewLine = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(snapshotLine.Start);
            // A top is given only when one view line covers exactly the whole snapshot line and is
            // fully visible; wrapped or partly scrolled lines return NaN.
            if (textViewLine == null || textViewLine.Extent != snapshotLine.Extent || textViewLine.VisibilityState != VisibilityState.FullyVisible)
            {
                //if the line is not visible, we should hide its margin icon
                return double.NaN;
            }
            // Converts to viewport-relative coordinates; e.g. TextTop 340 with ViewportTop 300
            // gives 40.
            return textViewLine.TextTop - _textView.ViewportTop;
        }

        /// <summary>
        /// Static, so it is shared by every controller instance.
        /// </summary>
        private static readonly MarginItemsFeatureToggle _marginItemsFeatureToggle = new MarginItemsFeatureToggle();

        /// <summary>
        /// Read from the margin's DataContext on every access, and null when that context is not a
        /// QuickActionsViewModel.
        /// </summary>
        QuickActionsViewModel ViewModel { get { return _margin.DataContext as QuickActionsViewModel; } }
    }
}
