using System.Windows.Controls;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// The LINQ analysis tool window's content: the query's operators as breadcrumbs and, for the selected one,
    /// the items it consumed, projected and produced (its data context is the FluentExpressionResultsViewModel).
    /// </summary>
    public partial class FluentExpressionResultsView : UserControl
    {
        public FluentExpressionResultsView()
        {
            InitializeComponent();
        }
    }
}
