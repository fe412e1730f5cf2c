namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// The data tip that opens over a LINQ operator's counter: the items the operator produced, in a watch tree.
    /// </summary>
    public partial class FluentPartDataTipWindow
    {
        public FluentPartDataTipWindow()
        {
            InitializeComponent();
            InitControls(watchControl, reusablePinnedControl);
        }
    }
}
