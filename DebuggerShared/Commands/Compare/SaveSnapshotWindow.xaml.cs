using System.Windows;

namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    /// <summary>
    /// Asks for the name a snapshot of a value is saved under.
    /// </summary>
    public partial class SaveSnapshotWindow
    {
        public SaveSnapshotWindow(string defaultName)
        {
            InitializeComponent();
            NameTextBox.Text = defaultName;
            NameTextBox.SelectAll();
            NameTextBox.Focus();
        }

        public string SnapshotName => NameTextBox.Text.Trim();

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SnapshotName.Length > 0)
            {
                DialogResult = true;
            }
        }
    }
}
