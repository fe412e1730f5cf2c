/*
 * Code-behind for the recursion annotation view; its constructor just loads the XAML content
 * through InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.Recursion
{
    public partial class RecursionAnnotationView : UserControl
    {
        public RecursionAnnotationView()
        {
            InitializeComponent();
        }
    }
}
