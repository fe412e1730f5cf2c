/*
 * Code-behind for the tracepoints view. After the XAML loads, the grid gets a table view with a
 * column header row as its only fixed header, no row selector pane, and the last column stretched.
 * The tooltip handler suppresses tooltips on elements fully visible within their top Control. An
 * empty-string tooltip is always suppressed.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public partial class TracepointsControl : System.Windows.Controls.UserControl
    {
        public TracepointsControl()
        {
            InitializeComponent();
            var columnManagerRowTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(ColumnManagerRow)) };
            var tableView = new TableView {UseDefaultHeadersFooters = false};
            tableView.FixedHeaders.Add(columnManagerRowTemplate);
            tableView.ShowRowSelectorPane = false;
            grid.View = tableView;
            tableView.ColumnStretchMode = ColumnStretchMode.Last;
        }

        private void FrameworkElement_OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // Measuring with infinite space lets the element report its full, unclipped desired
            // size before the visibility test.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var top = VisualTreeHelpers.TryFindTopParent<Control>(element);
            // With no Control ancestor, the tooltip is left to open normally.
            if (top == null) return;
            var visibilityTestingHelper = new VisibilityTestingHelper();
            var isVisible = visibilityTestingHelper.IsFullyVisible(element, top);
            // Returning early lets the tooltip open. This happens only for a non-empty or
            // non-string tooltip on an element that is partly hidden.
            if ((!(element.ToolTip is string) || !string.IsNullOrEmpty(element.ToolTip as string)) && !isVisible)
                return;

            e.Handled = true;
        }
    }
}
