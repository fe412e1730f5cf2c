/*
 * Modeless trial reminder window bound to a TrialMessageViewModel. It closes on its exit button
 * and drags with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Helpers.License;
using DebuggerShared.UI;

namespace DebuggerShared.Services.Notifications
{
    /// <summary>
    /// Interaction logic for TrialNotificationWindow.xaml
    /// </summary>
    internal partial class TrialNotificationWindow : SolvaVexModelessWindow
    {
        public TrialNotificationWindow(TrialMessageViewModel vm)
        {
            // Set before InitializeComponent so bindings resolve against the view model as the
            // markup loads.
            DataContext = vm;
            InitializeComponent();
        }
        private void OnExitButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();

            }
        }
    }
}
