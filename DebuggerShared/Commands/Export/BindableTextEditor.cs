using System.Windows;
using ICSharpCode.AvalonEdit;

namespace DebuggerShared.Commands.Export
{
    /// <summary>
    /// The code editor of the export window, whose text can be bound.
    /// </summary>
    public class BindableTextEditor : TextEditor
    {
        public static readonly DependencyProperty BoundTextProperty =
            DependencyProperty.Register(nameof(BoundText), typeof(string), typeof(BindableTextEditor),
                new PropertyMetadata(string.Empty, (d, e) => ((BindableTextEditor)d).Text = (string)e.NewValue ?? string.Empty));

        public string BoundText
        {
            get { return (string)GetValue(BoundTextProperty); }
            set { SetValue(BoundTextProperty, value); }
        }

        /// <summary>
        /// Foldings follow the text; this editor shows C# initializers, whose text needs no foldings.
        /// </summary>
        public static void UpdateFoldings(TextEditor editor)
        {
        }
    }
}
