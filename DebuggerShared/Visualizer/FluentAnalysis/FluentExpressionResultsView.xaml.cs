using System;
using System.Windows;
using System.Windows.Controls;
using Aga.Controls.Tree;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// The LINQ analysis tool window's content: the query's operators as breadcrumbs and, for the selected one,
    /// the items it consumed, projected and produced (its data context is the FluentExpressionResultsViewModel).
    /// A row chosen in a column, and a search ended in it, go to that column's commands.
    /// </summary>
    public partial class FluentExpressionResultsView : UserControl
    {
        public FluentExpressionResultsView()
        {
            InitializeComponent();
        }

        private FluentExpressionResultsViewModel ViewModel => DataContext as FluentExpressionResultsViewModel;

        private static object SelectedNode(RoutedEventArgs e) => (e.OriginalSource as TreeListItem)?.Node?.Tag;

        private void OnSourceItemSelected(object sender, RoutedEventArgs e) => ViewModel?.SourceNodeSelectedCommand.Execute(SelectedNode(e));

        private void OnProjectionItemSelected(object sender, RoutedEventArgs e) => ViewModel?.ProjectioNodeSelectedCommand.Execute(SelectedNode(e));

        private void OnDestinationItemSelected(object sender, RoutedEventArgs e) => ViewModel?.DestinationNodeSelectedCommand.Execute(SelectedNode(e));

        private void OnSourceSearchCompleted(object sender, EventArgs e) => ViewModel?.UpdateAfterSourceTreeSearchEndedCommand.Execute(null);

        private void OnProjectionSearchCompleted(object sender, EventArgs e) => ViewModel?.UpdateAfterProjectionTreeSearchEndedCommand.Execute(null);

        private void OnDestinationSearchCompleted(object sender, EventArgs e) => ViewModel?.UpdateAfterDestinationTreeSearchEndedCommand.Execute(null);
    }
}
