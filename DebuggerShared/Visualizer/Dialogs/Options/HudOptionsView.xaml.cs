/*
 * Code-behind whose constructor only loads the view's XAML layout.
 */
using System.Windows.Controls;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public partial class HudOptionsView : UserControl
    {
        public HudOptionsView()
        {
            InitializeComponent();
        }
    }
}
