/*
 * Code-behind for the login dialog: it loads the XAML content first, then sets a LoginViewModel
 * built from the given licence data as the data context for every binding; Login hands the
 * PasswordBox's password to it.
 */
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.Dialogs.Options;

namespace DebuggerShared.Visualizer.Dialogs
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : SolvaVexDialogWindow
    {
        public LoginWindow(Helpers.License.ILicenseData licenseData)
        {
            InitializeComponent();

            DataContext = new LoginViewModel(licenseData);
        }

        /// <summary>
        /// Logs in with the e-mail and the PasswordBox's password (which can't be bound); the window
        /// closes once the licence server authorizes.
        /// </summary>
        private async void OnLogin(object sender, RoutedEventArgs e)
        {
            var viewModel = (LoginViewModel)DataContext;
            await viewModel.LoginAsync(PasswordBox.Password);
            if (viewModel.Result == global::DebuggerShared.Services.License.Infra.LoginAndCheckAuthorizationResult.AuthorizationOk) Close();
        }
    }
}
