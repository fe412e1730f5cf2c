using System;
using System.Threading;

namespace DebuggerShared.Commands.Export
{
    /// <summary>
    /// Progress and cancellation of one export: the exporters report the fraction done (0 to 1), and the
    /// progress window shows it and can cancel.
    /// </summary>
    public class ExportProgressReport
    {
        /// <summary>
        /// Smaller steps than this are not shown, so a long export doesn't flood the window with updates.
        /// </summary>
        private const double MinimalStep = 0.01;

        private double _lastReportedPercentage;

        public CancellationTokenSource CancellationToken { get; } = new CancellationTokenSource();

        public ExportProgressView ProgressView { get; set; }

        public double Percentage => _lastReportedPercentage;

        public event Action<double> PercentageChanged;

        /// <summary>
        /// Passes the new fraction on when it moved by at least a percent (or reached the end), and stops
        /// the export when it was cancelled.
        /// </summary>
        public void ReportNewPercentageIfNecessary(double percentage)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();

            if (percentage - _lastReportedPercentage < MinimalStep && percentage < 1)
            {
                return;
            }

            _lastReportedPercentage = percentage;
            PercentageChanged?.Invoke(percentage);
            ProgressView?.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ProgressView.DataContext is ExportProgressViewModel viewModel)
                {
                    viewModel.Percentage = percentage * 100;
                }
            }));
        }
    }
}
