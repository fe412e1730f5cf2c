/*
 * Code-behind for a user control that wraps a boolean graph in a border and supplies the placement
 * rule for a popup.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph;
using JetBrains.Annotations;


namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    /// <summary>
    /// Interaction logic for SimplifyGraph.xaml
    /// </summary>
    public partial class SimplifyGraph : UserControl
    {
        public SimplifyGraph() : base()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Marked UsedImplicitly because it is referenced by name rather than called from code. It
        /// places the popup above its target and centers it horizontally, using the sizes and
        /// offset WPF passes in.
        /// </summary>
        [UsedImplicitly]
        private CustomPopupPlacement[] CustomPopupPlacementCallback(System.Windows.Size popupSize, System.Windows.Size targetSize, System.Windows.Point offset)
        {
            return PopupPlacement.PlacePopup(popupSize, targetSize, offset,
                VerticalPlacement.Top,HorizontalPlacement.Center);
        }
    }
}
