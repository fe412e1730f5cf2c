/*
 * Code-behind that receives its view model through the constructor and sets it as DataContext
 * before InitializeComponent loads the XAML content.
 */
using DebuggerShared.UI;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    public partial class DisableJustMyCodeDebuggingWindow
    {
        private readonly DisableJustMyCodeDebuggingViewModel _viewModel;

        public DisableJustMyCodeDebuggingWindow(DisableJustMyCodeDebuggingViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

    }
}
