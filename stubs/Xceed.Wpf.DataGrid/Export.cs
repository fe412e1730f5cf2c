// Stand-in for Xceed's DataGrid export (Xceed.Wpf.DataGrid.Export), which NuGet does not serve.
// ExporterBase walks a grid's visible columns and its rows in view order and calls the overridable
// steps for the header and every field; CsvExporter writes them as separated text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid.Export
{
    public class ExportColumn
    {
        public ExportColumn(string title, string fieldName)
        {
            Title = title;
            FieldName = fieldName;
        }

        public string Title { get; private set; }

        public string FieldName { get; private set; }
    }

    public class ExportContext
    {
        public int DetailLevel { get; internal set; }

        public int FieldIndex { get; internal set; }
    }

    public abstract class FormatSettingsBase
    {
        public string DateTimeFormat { get; set; }

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
    }

    public abstract class ExporterBase
    {
        private readonly DataGridControl _dataGridControl;

        protected ExporterBase(DataGridControl dataGridControl)
        {
            _dataGridControl = dataGridControl ?? throw new ArgumentNullException(nameof(dataGridControl));
        }

        /// <summary>
        /// This stub stores these two settings but Export never reads them, and it never raises
        /// DetailLevel above zero, so only flat rows are written. Xceed's exporter uses such
        /// settings for statistic values and detail levels.
        /// </summary>
        public bool ShowStatsInDetails { get; set; }

        public int StatFunctionDepth { get; set; }

        protected Stream BaseStream { get; private set; }

        public void Export(Stream stream)
        {
            BaseStream = stream;
            try
            {
                var columns = _dataGridControl.Columns
                    .Where(c => c.Visibility == Visibility.Visible)
                    .OrderBy(c => c.DisplayIndex)
                    .Select(c => new ExportColumn(c.Header?.ToString() ?? string.Empty, FieldNameOf(c)))
                    .ToList();
                var context = new ExportContext();
                StartExport();
                for (var i = 0; i < columns.Count; i++)
                {
                    context.FieldIndex = i;
                    StartHeaderField(context, columns[i].Title);
                }
                EndHeader(context, columns);
                foreach (var item in _dataGridControl.Items.Cast<object>().ToList())
                {
                    if (item == CollectionView.NewItemPlaceholder)
                        continue;
                    StartDataItem(context, item);
                    for (var i = 0; i < columns.Count; i++)
                    {
                        context.FieldIndex = i;
                        StartDataItemField(context, ValueOf(item, columns[i].FieldName));
                    }
                    EndDataItem(context, item);
                }
                BaseStream.Flush();
            }
            finally
            {
                BaseStream = null;
            }
        }

        private static string FieldNameOf(DataGridColumn column)
        {
            var binding = (column as DataGridBoundColumn)?.Binding as Binding;
            return binding?.Path?.Path ?? column.SortMemberPath;
        }

        private static object ValueOf(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            var value = item;
            foreach (var name in path.Split('.'))
            {
                var property = value?.GetType().GetProperty(name);
                value = property?.GetValue(value);
            }
            return value;
        }

        protected virtual void StartExport() { }
        protected virtual void StartHeaderField(ExportContext exportContext, string headerValue) { }
        protected virtual void EndHeader(ExportContext exportContext, IList<ExportColumn> columns) { }
        protected virtual void StartDataItem(ExportContext exportContext, object dataItem) { }
        protected virtual void StartDataItemField(ExportContext exportContext, object fieldValue) { }
        protected virtual void EndDataItem(ExportContext exportContext, object dataItem) { }
    }

    public class CsvFormatSettings : FormatSettingsBase
    {
        public char Separator { get; set; } = ',';

        public char TextQualifier { get; set; } = '"';
    }

    /// <summary>
    /// Writes the grid as separated text (UTF-8): a header line, then one line per row; text is put
    /// between qualifiers when it holds one, a separator or a line break ('\0' means no qualifier).
    /// </summary>
    public class CsvExporter : ExporterBase
    {
        private bool _firstField;

        public CsvExporter(DataGridControl dataGridControl) : base(dataGridControl)
        {
            FormatSettings = new CsvFormatSettings();
        }

        public CsvFormatSettings FormatSettings { get; private set; }

        protected override void StartExport() => _firstField = true;

        protected override void StartHeaderField(ExportContext exportContext, string headerValue) => WriteField(headerValue);

        protected override void EndHeader(ExportContext exportContext, IList<ExportColumn> columns) => EndLine();

        protected override void StartDataItemField(ExportContext exportContext, object fieldValue) => WriteField(Format(fieldValue));

        protected override void EndDataItem(ExportContext exportContext, object dataItem) => EndLine();

        private string Format(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is DateTime time && !string.IsNullOrEmpty(FormatSettings.DateTimeFormat))
                return time.ToString(FormatSettings.DateTimeFormat, FormatSettings.Culture);
            return Convert.ToString(value, FormatSettings.Culture);
        }

        private void WriteField(string text)
        {
            if (!_firstField)
                Write(FormatSettings.Separator.ToString());
            _firstField = false;
            text = text ?? string.Empty;
            var qualifier = FormatSettings.TextQualifier;
            if (qualifier != '\0' && text.IndexOfAny(new[] { qualifier, FormatSettings.Separator, '\r', '\n' }) >= 0)
                text = qualifier + text.Replace(qualifier.ToString(), new string(qualifier, 2)) + qualifier;
            Write(text);
        }

        private void EndLine()
        {
            Write(Environment.NewLine);
            _firstField = true;
        }

        private void Write(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            BaseStream.Write(bytes, 0, bytes.Length);
        }
    }
}
