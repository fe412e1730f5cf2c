/*
 * Shows the add-in's license and trial state and offers only the license actions that fit that
 * state: register a key, log in, log out or revoke an offline license. Each action works on the
 * license data reached through _viewModel. Each then calls Refresh, which rebuilds the bound view
 * model and recomputes which buttons show, so the window reflects the new state. Separate buttons
 * show usage statistics and copy machine details to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services.Notifications;
using DebuggerShared.Services.Usage;
using DebuggerShared.UI;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Helpers.License;

namespace DebuggerShared.Visualizer.Dialogs
{
    // ReSharper disable once RedundantExtendsListEntry
    internal partial class AboutWindow : SolvaVexDialogWindow
    {
        private readonly ITrialData _trialData;
        private readonly IUsageStatisticsProvider _usageStatisticsProvider;
        private readonly AboutWindowViewModel _viewModel;

        public AboutWindow(ITrialData trialData, IUsageStatisticsProvider usageStatisticsProvider)
        {
            _trialData = trialData;
            _usageStatisticsProvider = usageStatisticsProvider;
            _viewModel = new AboutWindowViewModel(trialData, usageStatisticsProvider);
            // The bound DataContext is a second instance, separate from _viewModel. Refresh
            // replaces only this bound one, while every handler keeps reading license data through
            // _viewModel.
            DataContext = new AboutWindowViewModel(trialData, usageStatisticsProvider);

            InitializeComponent();

            // Buttons exist only after InitializeComponent, so their visibility can be set only
            // after it.
            SetButtonsVisibility();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new RegisterWindow(_viewModel.TrialData.LicenseData);
            window.ShowModal();
            // Rebuilds the view and the buttons after the registration window, so a license
            // entered there shows up here.
            Refresh();
        }

        private void Refresh()
        {
            // Button visibility reads _viewModel, which replacing DataContext does not touch, so
            // these two steps can run in either order.
            SetButtonsVisibility();
            DataContext = new AboutWindowViewModel(_trialData, _usageStatisticsProvider);
        }

        private void RevokeButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseAndTrialData.InvalidateLicense();
            Refresh();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new LoginWindow(_viewModel.TrialData.LicenseData);
            window.ShowModal();
            Refresh();
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Logout reports failure by returning false. The window then keeps its current state
            // and only a message box is shown.
            if (_viewModel.TrialData.LicenseData.Logout())
            {
                Refresh();
                return;
            }

            SolvaVexMessageBoxWindow.Show("Logout error", "We couldn't log you out. Please try again later.", MessageBoxButton.OK);
        }

        /// <summary>
        /// Maps the two flags to buttons. With neither flag, Login and Register show. Logged in
        /// only shows Logout, and offline license only shows Revoke. With both flags, the four
        /// expressions below would hide every button, so the check after them shows Logout and
        /// Revoke.
        /// </summary>
        private void SetButtonsVisibility()
        {
            var licenseData = _viewModel.TrialData.LicenseData;

            var isLicensedOffline = licenseData.IsLicensedOffline;
            var isLoggedIn = licenseData.IsLoggedIn;

            LoginButton.Visibility = ToVis(!isLicensedOffline && !isLoggedIn);
            RegisterButton.Visibility = ToVis(!isLicensedOffline && !isLoggedIn);
            LogoutButton.Visibility = ToVis(!isLicensedOffline && isLoggedIn);
            RevokeButton.Visibility = ToVis(isLicensedOffline && !isLoggedIn);
            
            if (isLicensedOffline && isLoggedIn)
            {
                LogoutButton.Visibility = Visibility.Visible;
                RevokeButton.Visibility = Visibility.Visible;
            }
        }

        private static Visibility ToVis(bool value)
        {
            // Collapsed rather than Hidden, so hidden buttons take no layout space.
            return value ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CopyInfo_Click(object sender, RoutedEventArgs e)
        {
            // Replaces whatever text the clipboard held with the full machine details.
            Clipboard.SetText(MachineDetails.AllDetails);
        }

        private void ShowStatisticsHyperlinkClick(object sender, RoutedEventArgs e)
        {
            var window = new TrialNotificationWindow(new TrialMessageViewModel(_viewModel.TrialData, _viewModel.UsageStatisticsProvider));
            // Show is not modal, so the statistics window stays open on its own and this handler
            // returns at once.
            window.Show();
        }
    }
}
