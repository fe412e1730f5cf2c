/*
 * Prompts for an update. The install button sets a positive dialog result, which closes the
 * dialog, and records an update telemetry action; the caller acts on that result.
 */
using System.Windows;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Visualizer.Dialogs
{
    public partial class UpdateWindow
    {
        public UpdateWindow()
        {
            InitializeComponent();
        }

        private void InstallUpdate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.Update);
        }
    }
}
