/*
 * Empty WPF window; its constructor only loads markup that declares no content.
 */
using System.Windows;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Interaction logic for DummyWindow.xaml
    /// </summary>
    public partial class DummyWindow : Window
    {
        public DummyWindow()
        {
            InitializeComponent();
        }
    }
}
