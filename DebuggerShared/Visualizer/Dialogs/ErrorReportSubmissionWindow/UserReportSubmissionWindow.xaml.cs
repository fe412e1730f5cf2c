/*
 * Error-report form driven by its view model's events. It hides as soon as a submission starts and
 * closes when the view model reports it finished; Cancel closes it directly.
 */
using System;
using System.Windows;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Dialogs.ErrorReportSubmissionWindow
{
    public partial class UserReportSubmissionWindow
    {
        public UserReportSubmissionWindow([NotNull] UserReportSubmissionWindowViewModel viewModel)
        {
            InitializeComponent();

            // Nothing here unsubscribes, so the view model keeps references to this window's
            // handlers for as long as it lives.
            viewModel.SubmitFinished += viewModel_SubmitFinished;
            viewModel.SubmitStarted += viewModel_SubmitStarted;
            DataContext = viewModel;
        }

        private void viewModel_SubmitStarted(object sender, EventArgs e)
        {
            // Hidden rather than closed, so the window still exists when SubmitFinished later
            // closes it.
            Visibility = Visibility.Hidden;
        }

        private void viewModel_SubmitFinished(object sender, EventArgs e)
        {
            Close();
        }

        private void Cancel_Click([NotNull] object sender, [NotNull] RoutedEventArgs e)
        {
            Close();
        }
    }
}
