/*
 * Hosts a quick watch view model and runs its ClearDataCommand when the window closes.
 */
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public partial class QuickWatchWindow
    {
        public QuickWatchWindow(QuickWatchViewModelBase viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            Closed += (sender, args) => viewModel.ClearDataCommand.Execute(null);
        }
    }
}
