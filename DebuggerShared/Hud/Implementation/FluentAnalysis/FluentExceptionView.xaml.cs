/*
 * Code-behind for the adornment view, which holds a single button named JumpButton.
 */
using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// Interaction logic for FluentExceptionView.xaml
    /// </summary>
    public partial class FluentExceptionView : UserControl
    {
        public FluentExceptionView()
        {
            InitializeComponent();
        }
    }
}
