/*
 * Exports tracepoint messages. When Excel is registered, a separate task writes the messages into
 * a new .xlsx file in the temp folder, with evaluated values in bold, while a progress window is
 * shown; the file is then opened in a visible Excel instance through COM. Without Excel, the user
 * picks a file, and the grid's rows are written as comma-separated or tab-separated text. On the
 * Excel path any failure is shown in a message box. On the text path only an IOException is
 * caught, and it is reported as the file being open elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using DebuggerShared.Commands.Export;
using DebuggerShared.Extension_Methods;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.TracePoints;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using SolvaVex.Infrastructure.Common;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Export;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public class TracepointExporter
    {
        private const string TimeColumnName = "Time";
        private const string ProcessIdColumnName = "Process Id";
        private const string ThreadIdColumnName = "Thread Id";
        private const string MessageColumnName = "Message";
        private const string CurrentFrameColumnName = "Current Frame";

        public static async void Export(DataGridControl datagrid, IReadOnlyCollection<TracepointDisplayMessage> messages)
        {
            // Excel is considered installed only when its ProgID resolves to a type.
            if (IsExcelInstalled())
            {
                ExportProgressReport progressReport = InitializeProgressReport();
                try
                {
                    // The workbook is built away from the calling thread. The window is shown
                    // after the task starts, and the method resumes once the task ends, so the
                    // window is closed on both success and failure.
                    Task exportTask = Task.Factory.StartNew(() => ExportToExcel(messages, progressReport));
                    progressReport.ProgressView.Show();
                    await exportTask;
                    progressReport.ProgressView.Close();
                }
                catch (Exception e)
                {
                    progressReport.ProgressView.Close();
                    // A cancelled export ends quietly; any other failure is shown.
                    if (!(e is OperationCanceledException))
                        SolvaVexMessageBoxWindow.Show("Cannot Export Tracepoints", e.Message, MessageBoxButton.OK);
                }
            }
            else
            {
                ExportForNoExcel(datagrid);
                
            }
        }

        private static ExportProgressReport InitializeProgressReport()
        {
            var progressReport = new ExportProgressReport();
            // The view model gets the report's cancellation token, so the progress window and the
            // export share one cancellation source.
            var view = new ExportProgressView()
                           {
                               DataContext = new ExportProgressViewModel("Exporting tracepoints", progressReport.CancellationToken)
                           };
            progressReport.ProgressView = view;
            return progressReport;
        }

        private static void ExportToExcel(IReadOnlyCollection<TracepointDisplayMessage> messages, ExportProgressReport progressReport)
        {
            // The name carries a time stamp in a 12-hour format, so the AM/PM designator (tt)
            // keeps morning and evening exports apart.
            string fileName = "Tracepoints " + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt", CultureInfo.InvariantCulture) + ".xlsx";
            var fullFileName = Path.Combine(Consts.TempFolder, fileName);
            // The file must be fully written and saved before Excel is asked to open it.
            ExportToExcel(fullFileName, messages, progressReport);

            // Creates the COM object for this class id and casts it to Excel's Application
            // interface; Visible is set so the user sees the opened workbook.
            Application excelApplication = (Application) Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            excelApplication.Visible = true;
            // Type.Missing leaves each optional COM parameter at its default.
            excelApplication.Workbooks.Open(fullFileName,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing);
        }

        private static bool IsExcelInstalled()
        {
            return Type.GetTypeFromProgID("Excel.Application") != null;
        }

        private static void ExportForNoExcel(DataGridControl datagrid)
        {
            var saveFileDialog = new SaveFileDialog()
                                     {
                                         Filter = "Csv File (*.csv)|*.csv|Tsv File (*.tsv)|*.tsv|Text file (*.txt)|*.txt|All files (*.*)|*.*"
                                     };


            // ShowDialog returns a nullable bool, and only true goes on, so closing or cancelling
            // the dialog writes nothing.
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // FilterIndex counts from 1, so 2 is the Tsv entry of the filter string above.
                    ExportToCommaOrTabSeparated(datagrid, saveFileDialog, 2);
                }
                catch (IOException)
                {
                    // Only an IOException, such as the chosen file being locked, is handled here;
                    // other exceptions propagate.
                    NotifyFileIsAlreadyOpen();
                }
            }
        }

        private static void ExportToCommaOrTabSeparated(DataGridControl datagrid, SaveFileDialog saveFileDialog, int TSV_FILTER)
        {
            // This path reads rows from the grid control itself, while the Excel path reads the
            // message list.
            var csvExporter = new CsvExporter(datagrid);
            csvExporter.FormatSettings.DateTimeFormat = "MM/dd/yyyy HH:mm:ss.ff";
            // Choosing Tsv switches the separator to tab and replaces the text qualifier; Csv, Txt
            // and All files keep the exporter's default settings.
            if (saveFileDialog.FilterIndex == TSV_FILTER)
            {
                csvExporter.FormatSettings.Separator = '\t';
                csvExporter.FormatSettings.TextQualifier = '\0';
            }
            // A file held open by another program makes this call or the write throw the
            // IOException reported by the caller.
            using(var fs = saveFileDialog.OpenFile())
            {
                csvExporter.Export(fs);
            }
        }

        private static void NotifyFileIsAlreadyOpen()
        {
            SolvaVexMessageBoxWindow.Show("Cannot Export Tracepoints", 
                "The file is already open by another application and cannot be overwritten." + Environment.NewLine + "Please close the application and try again.",
                MessageBoxButton.OK);
        }


        private static void ExportToExcel(string fileName, IReadOnlyCollection<TracepointDisplayMessage> messages, ExportProgressReport progressReport)
        {
            string worksheetName = "Tracepoints Output";
            var file = new FileInfo(fileName);
            using (ExcelPackage excelFile = new ExcelPackage(file))
            {
                // If the file already has a sheet with this name, that sheet is deleted first, so
                // the export replaces it.
                if (excelFile.Workbook.Worksheets[worksheetName] != null)
                {
                    excelFile.Workbook.Worksheets.Delete(worksheetName);
                }
                ExcelWorksheet worksheet = excelFile.Workbook.Worksheets.Add(worksheetName);
                // Column 1 holds Time, so this format applies to each exported timestamp.
                worksheet.Column(1).Style.Numberformat.Format = "mm/dd/yyyy hh:mm:ss.00";
                WriteExcelHeader(worksheet);
                WriteMessagesToExcel(worksheet, messages, progressReport);
                // 5 is the number of columns written by WriteExcelHeader and WriteMessagesToExcel.
                ExcelExporter.SetFirstRowToBeHeader(worksheet, messages.Count, 5);
                // Autofit runs after every cell is filled; the header row alone is enough to give
                // the sheet a Dimension.
                worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
                excelFile.Save();
            }
        }

        private static void WriteMessagesToExcel(ExcelWorksheet worksheet, IEnumerable<TracepointDisplayMessage> messages, ExportProgressReport progressReport)
        {
            // Row 1 holds the header, so data starts at row 2.
            var row = 2;
            // The list is copied once, so the count used for progress matches the rows that are
            // written.
            var ownMessages = messages.ToList();
            var totalMessages = ownMessages.Count;
            foreach (var message in ownMessages)
            {
                worksheet.Cells[row, 1].Value = message.Time;
                worksheet.Cells[row, 2].Value = message.ProcessId;
                worksheet.Cells[row, 3].Value = message.ThreadId;
                // Each segment becomes a rich-text run, bold when it is an evaluated value; a null
                // Message leaves the cell empty.
                worksheet.Cells[row, 4].IsRichText = true;
                foreach (var messageSegment in message.Message?.MessageSegments ?? Enumerable.Empty<TracepointMessageSegment>())
                {
                    worksheet.Cells[row, 4].RichText.Add(messageSegment.Text).Bold = messageSegment.IsValue;
                }
                // Only the first stack line, the current frame, is exported; a missing or empty
                // stack gives an empty cell.
                worksheet.Cells[row, 5].Value = message.StackTrace == null || message.StackTrace.Lines.IsEmpty() ? string.Empty : message.StackTrace.Lines.First().ToString();
                row++;
                // The fraction done is reported after each row; with 4 messages, the first row
                // gives (3 - 2) / 4 = 0.25 and the last gives 1.0.
                progressReport.ReportNewPercentageIfNecessary((row - 2) / (double) totalMessages);
            }
        }

        private static void WriteExcelHeader(ExcelWorksheet worksheet)
        {
            // Header positions must match the column indices used in WriteMessagesToExcel.
            worksheet.Cells[1, 1].Value = TimeColumnName;
            worksheet.Cells[1, 2].Value = ProcessIdColumnName;
            worksheet.Cells[1, 3].Value = ThreadIdColumnName;
            worksheet.Cells[1, 4].Value = MessageColumnName;
            worksheet.Cells[1, 5].Value = CurrentFrameColumnName;
        }
    }
}
