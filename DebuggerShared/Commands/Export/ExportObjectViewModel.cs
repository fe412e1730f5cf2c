/*
 * Export runs in the constructor and again on every ShowingFullyQualified assignment. Each run
 * serializes the value to a JSON file and converts that file on a thread-pool task while a
 * progress window is open, then deletes the JSON file. It then either fills Text from the
 * exporter's output file or calls the close action. It closes when serialization fails, when the
 * user cancels, or when no output file exists.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer;
using ProfilingServerShared;

namespace DebuggerShared.Commands.Export
{
    /// <summary>
    /// Exports a value as a C# initializer: the debuggee serialises it, ObjectExporter turns the JSON into C#
    /// (with a progress window that can cancel), and the text is shown in the export window; changing the
    /// "Fully qualified" setting exports again.
    /// </summary>
    public class ExportObjectViewModel : ObservableObject
    {
        private readonly IDataValue _value;
        private readonly IThemingManager _themingManager;
        private readonly Action _close;
        private readonly ObjectExporter _exporter;
        private readonly SemanticPosition _semanticPosition;
        /// <summary>
        /// Starts empty so bindings see a non-null string before the first export finishes.
        /// </summary>
        private string _text = string.Empty;

        public ExportObjectViewModel(IDataValue value, IThemingManager themingManager, Action close, SemanticPosition semanticPosition)
        {
            _value = value;
            _themingManager = themingManager;
            _close = close;
            // One exporter is reused across re-exports; its TempTxtFilePath is read after each
            // run.
            _exporter = new ObjectExporter(semanticPosition);
            _semanticPosition = semanticPosition;
            // Runs during construction, so the close action can be invoked before the constructor
            // returns if serialization fails.
            Export();
        }

        public bool ShowingFullyQualified
        {
            get { return ElviRioSettings.Default.ShowingFullyQualified; }
            set
            {
                // The setter re-exports without checking whether the value changed, and the
                // setting is stored in ElviRioSettings.Default, so later exports start from it.
                ElviRioSettings.Default.ShowingFullyQualified = value;
                Export();
            }
        }

        private void Export()
        {
            string jsonPath;
            if (new JsonSerializationEngine(_semanticPosition).Serialize(_value.InternalName, ElviRioSettings.Default.SearchDepth, out jsonPath))
            {
                ExportAsync(jsonPath);
            }
            else
            {
                _close();
            }
        }

        public string ExportFileType => "C#";

        public string Text
        {
            get { return _text; }
            private set { Set(ref _text, value); }
        }

        private async void ExportAsync(string jsonPath)
        {
            var progressReport = new ExportProgressReport();
            var progressView = new ExportProgressView
            {
                DataContext = new ExportProgressViewModel("Exporting " + _value.DisplayName, progressReport.CancellationToken)
            };
            progressReport.ProgressView = progressView;
            progressView.Show();
            try
            {
                // The conversion runs on the thread pool; the finally closes the progress window
                // and deletes the JSON file whether it completes or throws.
                await Task.Run(() => _exporter.ExportToCSharp(jsonPath, _value.InternalName, progressReport));
            }
            finally
            {
                progressView.Close();
                ObjectExporter.TryDeleteFile(jsonPath);
            }

            // Cancellation and a missing output file both end by closing the export window instead
            // of showing any text.
            if (progressReport.CancellationToken.IsCancellationRequested || _exporter.TempTxtFilePath == null)
            {
                _close();
                return;
            }

            Text = File.ReadAllText(_exporter.TempTxtFilePath);
        }
    }
}
