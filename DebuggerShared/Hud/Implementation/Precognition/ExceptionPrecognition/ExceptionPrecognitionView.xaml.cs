/*
 * Code-behind for the WPF control that shows the predicted exception; it only loads its XAML
 * markup.
 */
using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>
    /// Interaction logic for ExceptionPrecognitionView.xaml
    /// </summary>
    public partial class ExceptionPrecognitionView : UserControl
    {
        public ExceptionPrecognitionView()
        {
            InitializeComponent();
        }
    }
}
