/*
 * Shows text in a TextBlock and swaps it for a TextBox while IsEditing is true. Entering edit mode
 * copies Text into the box, focuses it and selects all. Leaving edit mode writes the box back to
 * Text unless Escape ended the edit. Each change raises the bubbling IsEditingChanged event after
 * the content is swapped.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    /// <summary>
    /// Shows a text that, where it is editable, turns into an edit box on request (IsEditing): Enter or
    /// leaving the box keeps the edit, Escape drops it. IsEditingChanged bubbles up, so the watch
    /// control can re-measure the column.
    /// </summary>
    public class TextBlockWithCodeEditingMode : ContentControl
    {
        /// <summary>
        /// Binds two-way by default, so a committed edit flows back to a bound source without
        /// further setup.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TextBlockWithCodeEditingMode),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            nameof(IsEditable), typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(false));

        /// <summary>
        /// Every change of IsEditing goes through OnIsEditingChanged, which swaps the content.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
            nameof(IsEditing), typeof(bool), typeof(TextBlockWithCodeEditingMode), new PropertyMetadata(false, OnIsEditingChanged));

        public static readonly RoutedEvent IsEditingChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(IsEditingChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(TextBlockWithCodeEditingMode));

        private readonly TextBlock _textBlock = new TextBlock();
        private readonly TextBox _textBox = new TextBox();
        /// <summary>
        /// Set only by Escape; tells the leave-edit path to discard the box's text, then is reset.
        /// </summary>
        private bool _editDropped;

        public TextBlockWithCodeEditingMode()
        {
            // The read-only view follows Text through a binding to this control.
            _textBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(Text)) { Source = this });
            _textBox.KeyDown += TextBox_KeyDown;
            // Losing focus ends editing and, with _editDropped false, keeps the edit.
            _textBox.LostKeyboardFocus += (sender, args) => IsEditing = false;
            Content = _textBlock;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> IsEditingChanged
        {
            add { AddHandler(IsEditingChangedEvent, value); }
            remove { RemoveHandler(IsEditingChangedEvent, value); }
        }

        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TextBlockWithCodeEditingMode)d;
            var isEditing = (bool)e.NewValue;
            if (isEditing)
            {
                // Each edit starts from the current Text, discarding whatever the box held before.
                control._textBox.Text = control.Text;
                control.Content = control._textBox;
                control._textBox.Focus();
                control._textBox.SelectAll();
            }
            else
            {
                // Enter or focus loss commits; Escape has set _editDropped, so Text is left
                // unchanged.
                if (!control._editDropped)
                {
                    control.Text = control._textBox.Text;
                }

                control._editDropped = false;
                control.Content = control._textBlock;
            }

            // Raised after the content swap, so handlers measuring the column see the new content.
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<bool>((bool)e.OldValue, isEditing, IsEditingChangedEvent));
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                // Enter commits, Escape discards; e.Handled stops the key from reaching other
                // handlers.
                _editDropped = e.Key == Key.Escape;
                IsEditing = false;
                e.Handled = true;
            }
        }
    }
}
