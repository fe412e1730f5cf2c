/*
 * A Run whose text can be data-bound through a Content dependency property.
 */
using System.Windows;
using System.Windows.Documents;

namespace DebuggerShared.Helpers.Wpf
{
    public class BindableRun : Run
    {   
        /// <summary>
        /// Defaults to an empty string. Every change is pushed into the Run's Text by the callback.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content",
            typeof(string),
            typeof(BindableRun),
            new UIPropertyMetadata(
                string.Empty,
                new PropertyChangedCallback(ContentChanged)));

        public string Content
        {
            get
            {
                return (string)GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        private static void ContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((BindableRun)o).ContentChanged((string)e.NewValue);
        }

        /// <summary>
        /// Text is overwritten on every Content change, so Text set directly is lost at the next
        /// Content update.
        /// </summary>
        private void ContentChanged(string value)
        {
            Text = value;
        }
    }
}
