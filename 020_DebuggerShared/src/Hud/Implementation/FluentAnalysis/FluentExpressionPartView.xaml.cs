using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// The counter shown under a LINQ operator: its selected item out of the items it produced, with buttons to step through them.
    /// </summary>
    public partial class FluentExpressionPartView : UserControl
    {
        public FluentExpressionPartView()
        {
            InitializeComponent();
        }
    }
}
