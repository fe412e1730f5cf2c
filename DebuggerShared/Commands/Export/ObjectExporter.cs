/*
 * Turns a value the debugger has serialized to JSON into XML, C# or Excel output, with Export
 * choosing the method by format. ExportToXml and ExportToCSharp each write a new timestamped file
 * in Consts.TempFolder and record its path in TempXmlFilePath or TempTxtFilePath. They delete the
 * previously recorded file only after the new one is written. On cancellation they delete the new
 * file and restore the old path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.XPath;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
    using DebuggerShared.Visualizer;
using Microsoft.CSharp;
using Microsoft.Samples;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;

namespace DebuggerShared.Commands.Export
{
    public class ObjectExporter
    {
        private readonly SemanticPosition _semanticPosition;
        /// <summary>
        /// Path of the latest XML output; restored to the previous path when ExportToXml fails for
        /// any reason.
        /// </summary>
        public string TempXmlFilePath;
        /// <summary>
        /// Path of the latest C# text output; restored to the previous path only when
        /// ExportToCSharp is cancelled.
        /// </summary>
        public string TempTxtFilePath;
        private const string DateFormat = "yyyy-MM-dd_hh-mm-ss-fff";
        /// <summary>
        /// Characters written per write call, so progress can be reported between chunks.
        /// </summary>
        private const int ChunkSize = 10000;
        /// <summary>
        /// Progress stands at this fraction once deserialization is done; writing the C# text
        /// covers the remaining WritingCSharpCodePercentage, and the two sum to 1.0.
        /// </summary>
        public const double DeserializingJsonPercentage = 0.9;
        public const double WritingCSharpCodePercentage = 0.1;

        public ObjectExporter(SemanticPosition semanticPosition)
        {
            _semanticPosition = semanticPosition;
        }
        
        public void Export(ExportFormats format, string path, IDataValue value, ExportProgressReport progressReport)
        {
            switch (format)
            {
                case ExportFormats.Xml:
                    ExportToXml(path, progressReport);
                    break;
                case ExportFormats.Excel:
                    ExportToExcel(path, value);
                    break;
                case ExportFormats.CSharp:
                    ExportToCSharp(path, value.InternalName, progressReport);
                    break;
                case ExportFormats.Json:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
        }

        public void ExportToCSharp(string jsonPath, string rootName, ExportProgressReport progressReport)
        {
            // Kept so its file can be deleted after success, or the field restored after
            // cancellation.
            string oldTempTxtFilePath = TempTxtFilePath;
            JsonSerializationEngine serializer = new JsonSerializationEngine(_semanticPosition);
            string timeStamp = " " + DateTime.Now.ToString((DateFormat), CultureInfo.InvariantCulture);
            TempTxtFilePath = Path.Combine(Consts.TempFolder, "temp" + timeStamp + ".txt");
            try
            {
                DebugValue deserializedDebugValue = serializer.DeserializeInDebugger(jsonPath, rootName, progressReport);
                string cSharpCode = new CSharpExporter().ExportToCSharp(deserializedDebugValue, progressReport);
                using (FileStream fileStream = new FileStream(TempTxtFilePath, FileMode.Create))
                {
                    int chunkIndex = 0;
                    // Writes the code in ChunkSize pieces: 25000 characters go out as 10000, 10000
                    // and 5000. Empty code skips the loop, leaving an empty file and never
                    // dividing by zero.
                    while (chunkIndex * ChunkSize < cSharpCode.Length)
                    {
                        fileStream.WriteString(cSharpCode.Substring(chunkIndex*ChunkSize,
                            Math.Min(ChunkSize, cSharpCode.Length - chunkIndex*ChunkSize)));
                        chunkIndex++;

                        // Bytes written are measured against characters: with one byte per
                        // character, after the first of those chunks progress is 0.9 + 0.1 × 10000
                        // / 25000 = 0.94.
                        double percentage = DeserializingJsonPercentage + (WritingCSharpCodePercentage) * fileStream.Position/ cSharpCode.Length;
                        progressReport.ReportNewPercentageIfNecessary(percentage);
                    }

                    fileStream.Flush();

                    TryDeleteFile(oldTempTxtFilePath);
                }
            }
            catch (OperationCanceledException)
            {
                TryDeleteFile(TempTxtFilePath);
                TempTxtFilePath = oldTempTxtFilePath;
            }
        }

        public void ExportToXml(string jsonFilePath, ExportProgressReport progressReport)
        {
            // The JSON is read from the same-named file with extension bin, so data.json is read
            // from data.bin.
            jsonFilePath = Path.ChangeExtension(jsonFilePath, "bin");
            FileStream jsonStream = new FileStream(
                jsonFilePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);
                
            // The factory reader presents the JSON as an XML node tree. Max quotas keep large
            // values within its size limits.
            XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(
                jsonStream,
                XmlDictionaryReaderQuotas.Max);
            XmlBookmarkReader xreader = new XmlBookmarkReader(reader);
            ExportXmlReader exportXmlReader = new ExportXmlReader(xreader, jsonStream, progressReport);
            string oldTempXmlFilePath = TempXmlFilePath;
            string timeStamp = " " + DateTime.Now.ToString((DateFormat), CultureInfo.InvariantCulture);
            TempXmlFilePath = Path.Combine(Consts.TempFolder, "temp" + timeStamp + ".xml");
            FileStream fileStream = new FileStream(TempXmlFilePath, FileMode.Create);
            try
            {
                using (jsonStream)
                {
                    using (exportXmlReader)
                    {
                        // Output is indented, has no XML declaration and drops duplicate namespace
                        // declarations. It is encoded with Encoding.Default, which depends on the
                        // runtime and system.
                        XmlWriterSettings settings = new XmlWriterSettings
                        {
                            Indent = true,
                            OmitXmlDeclaration = true,
                            Encoding = System.Text.Encoding.Default,
                            NamespaceHandling = NamespaceHandling.OmitDuplicates
                        };
                        using (XmlWriter writer = XmlWriter.Create(fileStream, settings))
                        {
                            writer.WriteNode(exportXmlReader, true);
                            writer.Flush();
                            writer.Close();
                        }
                    }
                }

                fileStream.Dispose();
                TryDeleteFile(oldTempXmlFilePath);
            }
            catch (Exception e)
            {
                fileStream.Dispose();
                TryDeleteFile(TempXmlFilePath);
                TempXmlFilePath = oldTempXmlFilePath;
                // A cancelled conversion ends quietly; any other failure reaches the caller.
                if (!(e is OperationCanceledException))
                    throw;
            }
        }

        public void ExportToExcel(string path, IDataValue value)
        {
            new ExcelExporter().ExportToExcel(path, value, _semanticPosition);
        }

        /// <summary>
        /// Swallows every exception, so a null path (a field never set) or a locked file is
        /// ignored.
        /// </summary>
        public static void TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch
            {
                return;
            }
        }
    }
}
