/*
 * Code-behind for the post-exception annotation view; the constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.PostException
{
    /// <summary>
    /// Interaction logic for PostExceptionView.xaml
    /// </summary>
    public partial class PostExceptionView : UserControl
    {
        public PostExceptionView()
        {
            InitializeComponent();
        }
    }
}
