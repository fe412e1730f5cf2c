/*
 * Code-behind for a WPF user control whose only logic is loading its XAML through
 * InitializeComponent at construction.
 */
using System.Windows.Controls;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// Interaction logic for SimplifyResultView.xaml
    /// </summary>
    public partial class SimplifyResultView : UserControl
    {
        public SimplifyResultView()
        {
            InitializeComponent();
        }
    }
}
