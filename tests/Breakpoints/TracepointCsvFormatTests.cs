using System;
using DebuggerShared.Visualizer.TracePoints.Exporters;
using Xunit;

namespace Tests.Breakpoints
{
    /// <summary>
    /// Where Excel is missing, the tracepoint log is saved as separated text; each header and field goes
    /// through the CSV formatting rules of the export settings.
    /// </summary>
    public class TracepointCsvFormatTests
    {
        [Fact]
        public void TextIsQualifiedAndQualifierInsideIsDoubled()
        {
            var settings = new SolvaVexFormatSettings { TextQualifier = "\"" };

            Assert.Equal("\"x was set to \"\"a\"\"\"", SolvaVexFormatHelper.FormatCsvData(typeof(string), "x was set to \"a\"", settings));
            // A field's type comes from its value: numbers are never qualified.
            Assert.Equal("42", SolvaVexFormatHelper.FormatCsvData(null, 42, settings));
        }

        [Fact]
        public void DefaultSettingsWriteTextAsItIsAndTimesInTheirFormat()
        {
            var settings = new SolvaVexFormatSettings();

            Assert.Equal("a,b", SolvaVexFormatHelper.FormatCsvData(typeof(string), "a,b", settings));
            Assert.Equal("03/04/2021 01:05:06.70", SolvaVexFormatHelper.FormatCsvData(null, new DateTime(2021, 3, 4, 13, 5, 6, 700), settings));
            Assert.Equal(string.Empty, SolvaVexFormatHelper.FormatCsvData(null, DBNull.Value, settings));
        }
    }
}
