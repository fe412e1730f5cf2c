/*
 * Shows a modeless window holding one animation image. Once the window has loaded, it grows to 320
 * by 210 if its view model asks for the high layout.
 */
using System.Windows;
using DebuggerShared.UI;

namespace DebuggerShared.Discoverability
{
    /// <summary>
    /// Interaction logic for DiscoverabilityWindow.xaml
    /// </summary>
    public partial class DiscoverabilityWindow : SolvaVexModelessWindow
    {
        public DiscoverabilityWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A data context that is null, or that is not a DiscoverabilityViewModelBase, leaves
            // the size unchanged.
            if (DataContext == null)
            {
                return;
            }

            var vm = DataContext as DiscoverabilityViewModelBase;
            if (vm == null) return;
            if (vm.IsHigh)
            {
                Width = 320;
                Height = 210;
            }
        }
    }
}
