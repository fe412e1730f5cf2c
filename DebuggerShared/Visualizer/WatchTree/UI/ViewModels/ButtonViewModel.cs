using System.Windows.Input;

namespace DebuggerShared.Visualizer.WatchTree.UI.ViewModels
{
    /// <summary>
    /// A button of the quick watch window; its command gets the expression text.
    /// </summary>
    public class ButtonViewModel
    {
        public string Text { get; set; }

        public ICommand Command { get; set; }
    }
}
