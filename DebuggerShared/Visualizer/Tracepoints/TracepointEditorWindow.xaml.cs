/*
 * Code-behind for the message editor window: it loads the XAML, lets the window be dragged by
 * pressing the left button on its main border, and has a helper that clicks a button through its
 * UI Automation invoke pattern.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.UI;
using DebuggerShared.UI.CodeEditor;

namespace DebuggerShared.Visualizer.Tracepoints
{
    /// <summary>
    /// Interaction logic for TracepointMessageEditorWindow.xaml
    /// </summary>
    public partial class TracepointMessageEditorWindow
    {
        public TracepointMessageEditorWindow()
        {
            this.InitializeComponent();
        }

        private void MainBorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left mouse button is down, which this
            // left-button-down handler guarantees.
            this.DragMove();
        }

        private static void PerformClick(Button button)
        {
            ButtonAutomationPeer buttonAutomationPeer = new ButtonAutomationPeer(button);
            IInvokeProvider invokeProvider = buttonAutomationPeer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            invokeProvider.Invoke();
        }
    }
}
