/*
 * Opens a URL with the shell's default handler; if launching throws, logs a warning and shows the
 * URL in a message box so the user can open it by hand.
 */
namespace DebuggerShared.Services
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using SolvaVex.Infrastructure.Common.Services;
    using UI;
    using Logger = SolvaVex.Infrastructure.Common.Services.Logger;

    public static class UrlNavigator
    {
        public static void GoToUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Warn("Unable to launch the default browser", ex);

                SolvaVexMessageBoxWindow.Show("SolvaVex", $"Unable to launch the default browser. Please visit {url}", MessageBoxButton.OK);
            }
        }
    }
}
