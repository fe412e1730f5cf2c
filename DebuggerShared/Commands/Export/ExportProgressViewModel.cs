/*
 * View model for the export progress window: a title, a percentage, and a cancel command that
 * cancels the token source the progress report checks.
 */
using System.Threading;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;

namespace DebuggerShared.Commands.Export
{
    public class ExportProgressViewModel : ObservableObject
    {
        private double _percentage;

        public ExportProgressViewModel(string title, CancellationTokenSource cancellationToken)
        {
            Title = title;
            // Cancel only sets the token; the export stops the next time it reports progress.
            CancelCommand = new RelayCommand(_ => cancellationToken.Cancel());
        }

        public string Title { get; }

        /// <summary>From 0 to 100.</summary>
        public double Percentage
        {
            get { return _percentage; }
            set { Set(ref _percentage, value); }
        }

        public ICommand CancelCommand { get; }
    }
}
