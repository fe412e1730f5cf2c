/*
 * Holds the export options for saved trace output: a field separator, an optional text qualifier,
 * a line break and a date format, each set to a default by the constructor.
 */
using Xceed.Wpf.DataGrid.Export;
using System.Windows;
using System;
using Newtonsoft.Json;

namespace DebuggerShared.Visualizer.TracePoints.Exporters
{
    public class SolvaVexFormatSettings : FormatSettingsBase
    {
        public string Separator { get; set; }
        public string TextQualifier { get; set; }
        public string NewLine { get; set; }

        public SolvaVexFormatSettings()
        {
            this.Separator = "▲";
            this.TextQualifier = string.Empty;
            this.NewLine = Environment.NewLine;
            // Standard .NET custom format with two-digit month and day, four-digit year, 24-hour
            // clock hours, and hundredths of a second.
            this.DateTimeFormat = "MM/dd/yyyy HH:mm:ss.ff";
        }
    }
}
