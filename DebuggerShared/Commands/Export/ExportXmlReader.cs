using System.IO;
using System.Xml;
using Microsoft.Samples;

namespace DebuggerShared.Commands.Export
{
    /// <summary>
    /// Reads the XML form of a serialized value for the XML export: as it reads, it reports how much of the
    /// JSON file it has consumed, and it stops (OperationCanceledException) when the export is cancelled.
    /// </summary>
    public class ExportXmlReader : XmlBookmarkReader
    {
        private readonly Stream _jsonStream;
        private readonly ExportProgressReport _progressReport;

        public ExportXmlReader(XmlReader reader, Stream jsonStream, ExportProgressReport progressReport) : base(reader)
        {
            _jsonStream = jsonStream;
            _progressReport = progressReport;
        }

        public override bool Read()
        {
            var read = base.Read();
            if (_progressReport != null && _jsonStream.CanSeek && _jsonStream.Length > 0)
            {
                _progressReport.ReportNewPercentageIfNecessary((double)_jsonStream.Position / _jsonStream.Length);
            }

            return read;
        }
    }
}
