/*
 * A WPF behavior that highlights code spans in the editor while its control is hovered or focused.
 * It removes the highlight when the mouse leaves, focus is lost, or the control is hidden.
 * Highlighting goes through a ContextClassifier that is bound, at construction, to the text view
 * active at that time. Subclasses supply the spans and a clone. Each event handler catches and
 * logs its own exceptions without showing the error UI, so a failure stays inside the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Behavior = System.Windows.Interactivity.Behavior;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>
    /// This is abstract because the spans to highlight and the way to copy the behavior differ
    /// between subclasses.
    /// </summary>
    public abstract class HighlightCodeOnFocusedBehavior : Behavior<Control>, ISolvaVexBehaviour
    {
        protected readonly ContextClassifierProvider _classifierProvider;
        /// <summary>
        /// The classifier is fixed to the view active at construction. A later switch of the active
        /// editor does not move the highlighting.
        /// </summary>
        protected readonly ContextClassifier _classifier;

        /// <summary>
        /// Called again on each highlight rather than cached.
        /// </summary>
        protected abstract IEnumerable<SnapshotSpan> GetSpans();

        /// <summary>
        /// Menu items attach a fresh clone to each control they create, because a single behavior
        /// instance can be attached to only one element.
        /// </summary>
        public abstract Behavior CloneBehavior();

        protected HighlightCodeOnFocusedBehavior(ContextClassifierProvider classifierProvider)
        {
            _classifierProvider = classifierProvider;
            // Requires an active editor view when the behavior is created, because the classifier
            // lookup goes through it.
            _classifier = GetContextClassifierForCurrentTextView(classifierProvider);
        }

        protected override void OnAttached()
        {
            AssociatedObject.IsVisibleChanged += OnIsVisibleChanged;
            AssociatedObject.GotFocus += OnGotFocus;
            AssociatedObject.MouseEnter += OnMouseEnter;
            AssociatedObject.LostFocus += OnLostFocus;
            // Both logical and keyboard focus loss clear the highlight. Clearing twice is harmless
            // because each call just sets an empty span set.
            AssociatedObject.LostKeyboardFocus += OnLostFocus;
            AssociatedObject.MouseLeave += OnMouseLeave;
        }

        protected override void OnDetaching()
        {
            // Unsubscribing every handler registered in OnAttached stops the control from driving
            // this classifier after the behavior detaches.
            AssociatedObject.IsVisibleChanged -= OnIsVisibleChanged;
            AssociatedObject.GotFocus -= OnGotFocus;
            AssociatedObject.MouseEnter -= OnMouseEnter;
            AssociatedObject.LostFocus -= OnLostFocus;
            AssociatedObject.LostKeyboardFocus -= OnLostFocus;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // NewValue is the boxed new IsVisible value. Only the hide transition is acted on,
                // and becoming visible does not highlight.
                var isVisible = (bool)e.NewValue;
                if (!isVisible)
                {
                    ClearHighlight();
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("HighlightCodeOnFocusedBehavior.OnMouseEnter failed", ex);
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Highlight();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("HighlightCodeOnFocusedBehavior.OnMouseEnter failed", ex);
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                ClearHighlight();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("HighlightCodeOnFocusedBehavior.OnMouseLeave failed", ex);
            }
        }
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Highlight();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("HighlightCodeOnFocusedBehavior.OnGotFOcus failed", ex);
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearHighlight();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("HighlightCodeOnFocusedBehavior.OnLostFocus failed", ex);
            }
        }

        private void Highlight()
        {
            // Replaces the classifier's whole span set with the current spans, rather than adding
            // to it.
            _classifier.SetContextSpans(GetSpans());
        }

        private void ClearHighlight()
        {
            // An empty span set removes any highlight this or another behavior placed on the view.
            _classifier.SetContextSpans(Enumerable.Empty<SnapshotSpan>());
        }

        private static ContextClassifier GetContextClassifierForCurrentTextView(ContextClassifierProvider provider)
        {
	        // Resolves the active Visual Studio text view through its text view host.
	        var textView = VisualStudioServices.VsTextManager.GetActiveView().GetTextViewHost().TextView;
	        return provider.GetClassifierForView(textView);
        }
    }
}
