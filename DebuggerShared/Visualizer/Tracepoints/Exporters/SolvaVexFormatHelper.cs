using System;
using System.Globalization;

namespace DebuggerShared.Visualizer.TracePoints.Exporters
{
    /// <summary>
    /// Formats one header or field value for <see cref="SolvaVexCsvExporter"/>: dates with the settings'
    /// date format, text between the settings' text qualifiers (a qualifier inside is doubled), anything
    /// else as its current-culture text; null gives an empty field.
    /// </summary>
    public static class SolvaVexFormatHelper
    {
        public static string FormatCsvData(Type dataType, object dataValue, SolvaVexFormatSettings formatSettings)
        {
            if (dataValue == null || dataValue is DBNull)
                return string.Empty;

            if (dataType == null)
                dataType = dataValue.GetType();

            if (dataValue is DateTime && !string.IsNullOrEmpty(formatSettings.DateTimeFormat))
                return ((DateTime)dataValue).ToString(formatSettings.DateTimeFormat, CultureInfo.CurrentCulture);

            var text = Convert.ToString(dataValue, CultureInfo.CurrentCulture);
            if (dataType == typeof(string) && !string.IsNullOrEmpty(formatSettings.TextQualifier))
                return formatSettings.TextQualifier + text.Replace(formatSettings.TextQualifier, formatSettings.TextQualifier + formatSettings.TextQualifier) + formatSettings.TextQualifier;

            return text;
        }
    }
}
