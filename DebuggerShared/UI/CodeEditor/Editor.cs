/*
 * Hosts a Visual Studio text view as the content of a WPF control and keeps it in step with the
 * Text dependency property. Setting EditorSpecification creates a view through
 * EditorTextViewFactory, seeded with the current Text, and moves the buffer-change handler to the
 * new buffer. Setting Dependencies copies each key/value pair into the view's property bag, where
 * GetDependency reads them back. Edits to the buffer write Text while _updatingText is set, and
 * OnTextChanged ignores changes made under that flag. Until EditorSpecification is set there is no
 * view, and Text is only stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// A one-expression Visual Studio editor for the extension's windows (tracepoint message, filter,
    /// search): a text view of the <see cref="EditorSpecification"/> content type, so that its
    /// completion, classifier and key processor apply; <see cref="Text"/> follows the buffer both ways,
    /// and <see cref="Dependencies"/> are put in the view's properties for its completion strategy.
    /// </summary>
    public class Editor : ContentControl
    {
        /// <summary>
        /// BindsTwoWayByDefault sends what the user types back through a binding on Text without
        /// the binding having to ask for TwoWay.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(Editor),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        /// <summary>
        /// Each new value builds a new text view; a null value makes CreateTextView return without
        /// building one.
        /// </summary>
        public static readonly DependencyProperty EditorSpecificationProperty = DependencyProperty.Register(
            "EditorSpecification", typeof(EditorContentType), typeof(Editor), new PropertyMetadata(null, OnEditorSpecificationChanged));

        /// <summary>
        /// Copied into the view's properties when it changes and again whenever a view is created,
        /// so this property and EditorSpecification may be set in either order.
        /// </summary>
        public static readonly DependencyProperty DependenciesProperty = DependencyProperty.Register(
            "Dependencies", typeof(EditorDependencies), typeof(Editor), new PropertyMetadata(null, OnDependenciesChanged));

        /// <summary>
        /// True while OnBufferChanged writes Text, so that OnTextChanged does not write the same
        /// text back into the buffer.
        /// </summary>
        private bool _updatingText;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public EditorContentType EditorSpecification
        {
            get { return (EditorContentType)GetValue(EditorSpecificationProperty); }
            set { SetValue(EditorSpecificationProperty, value); }
        }

        public EditorDependencies Dependencies
        {
            get { return (EditorDependencies)GetValue(DependenciesProperty); }
            set { SetValue(DependenciesProperty, value); }
        }

        /// <summary>
        /// The text being edited.
        /// </summary>
        public string TextToEdit => TextView != null ? TextView.TextBuffer.CurrentSnapshot.GetText() : Text;

        /// <summary>
        /// Null until an EditorSpecification has been set.
        /// </summary>
        public IWpfTextView TextView { get; private set; }

        /// <summary>
        /// Puts the keyboard focus in the text view (in the control itself until the view exists).
        /// </summary>
        public void SetFocus()
        {
            if (TextView != null)
                Keyboard.Focus(TextView.VisualElement);
            else
                Focus();
        }

        public void MoveCaretToEnd()
        {
            if (TextView == null)
                return;
            // A position equal to the snapshot length lies after the last character.
            TextView.Caret.MoveTo(new SnapshotPoint(TextView.TextSnapshot, TextView.TextSnapshot.Length));
        }

        private static void OnEditorSpecificationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Editor)d).CreateTextView();
        }

        private static void OnDependenciesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Editor)d).StoreDependencies();
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (Editor)d;
            // Skips the update when the change came from the buffer itself, or when no view exists
            // yet; in that case Text becomes the initial content once a view is created.
            if (editor._updatingText || editor.TextView == null)
                return;
            var buffer = editor.TextView.TextBuffer;
            // A null Text clears the buffer. The comparison skips a Replace, and the Changed event
            // it would raise, when the buffer already holds that text.
            var text = (string)e.NewValue ?? string.Empty;
            if (buffer.CurrentSnapshot.GetText() != text)
                buffer.Replace(new Span(0, buffer.CurrentSnapshot.Length), text);
        }

        private void CreateTextView()
        {
            if (EditorSpecification == null)
                return;
            // Unhooks the previous buffer so that a replaced view no longer writes into Text.
            if (TextView != null)
                TextView.TextBuffer.Changed -= OnBufferChanged;
            var host = VisualStudioServices.ComponentModel.GetService<EditorTextViewFactory>().CreateEditorTextView(EditorSpecification, Text ?? string.Empty);
            TextView = host.TextView;
            TextView.TextBuffer.Changed += OnBufferChanged;
            // Dependencies that were set before any view existed are copied now.
            StoreDependencies();
            Content = host.HostControl;
        }

        private void StoreDependencies()
        {
            // Existing keys are overwritten, but keys from an earlier Dependencies value that the
            // new one lacks stay in the view.
            if (TextView == null || Dependencies == null)
                return;
            foreach (var dependency in Dependencies.Items)
                TextView.Properties[dependency.Key] = dependency.Value;
        }

        private void OnBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            _updatingText = true;
            try
            {
                // e.After is the snapshot immediately after the edit.
                Text = e.After.GetText();
            }
            finally
            {
                _updatingText = false;
            }
        }
    }

    public static class EditorDependenciesExtensions
    {
        /// <summary>
        /// A value the editor's owner handed to the editor under <paramref name="key"/>.
        /// </summary>
        public static T GetDependency<T>(this ITextView textView, string key)
        {
            object value;
            // A missing key returns default(T); a stored value of another type makes the cast
            // throw InvalidCastException.
            return textView.Properties.TryGetProperty(key, out value) ? (T)value : default(T);
        }
    }
}
