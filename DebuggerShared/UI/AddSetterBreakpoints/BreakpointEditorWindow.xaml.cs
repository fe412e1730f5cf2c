/*
 * Code-behind for a modeless breakpoint editor window that holds its view model, can be dragged by
 * its main border and can click a button programmatically.
 */
using System.Windows.Input;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Peers;
using DebuggerShared.UI;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using System.Windows;
using DebuggerShared.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    /// <summary>
    /// Interaction logic for BreakpointEditorWindow.xaml
    /// </summary>
    public partial class BreakpointEditorWindow : SolvaVexModelessWindow
    {
        public BreakpointViewModelBase<BreakpointInfo> ViewModel
        {
            get; set;
        }
        public BreakpointEditorWindow()
        {
            this.InitializeComponent();
            // The window does not stay above other windows.
            this.Topmost = false;
        }
        private void MainBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is held down, which is why it is
            // called from this button-down handler.
            DragMove();
        }

        /// <summary>
        /// This clicks the button through its UI Automation invoke pattern, so Click fires as it
        /// would for a real click.
        /// </summary>
        private static void PerformClick(Button button)
        {
            (new ButtonAutomationPeer(button).GetPattern(PatternInterface.Invoke) as IInvokeProvider).Invoke();
        }
    }
}
