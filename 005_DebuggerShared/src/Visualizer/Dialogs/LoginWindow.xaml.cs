/*
 * Code-behind for the login dialog: it loads the XAML content first, then sets a LoginViewModel
 * built from the given licence data as the data context for every binding.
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
    }
}
