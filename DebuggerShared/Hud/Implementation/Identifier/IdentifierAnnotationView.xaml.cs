/*
 * Code-behind for the identifier annotation view, adding an IsPreview flag and forwarding mouse
 * entry to the data context's highlight command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace DebuggerShared.Hud.Implementation.Identifier
{
    public partial class IdentifierAnnotationView
    {
        /// <summary>
        /// Defaults to false; the IsPreview wrapper below reads and writes through this property,
        /// so bindings and styles set on it take effect.
        /// </summary>
        public static readonly DependencyProperty IsPreviewProperty = DependencyProperty.Register("IsPreview", typeof(bool), typeof(IdentifierAnnotationView), new PropertyMetadata(default(bool)));

        public IdentifierAnnotationView()
        {
            InitializeComponent();
        }

        /// <summary>Hovering a value highlights it (in Simplify, navigates the statement to it).</summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as ExpressionViewModel)?.HighlightOnMouseEnterCommand.Execute(null);
        }

        public bool IsPreview
        {
            get { return (bool)GetValue(IsPreviewProperty); }
            set { SetValue(IsPreviewProperty, value); }
        }
    }
}
