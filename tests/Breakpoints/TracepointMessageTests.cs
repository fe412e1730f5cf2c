/*
 * Tests the tracepoint message format of DebuggerExpressionGenerator. GetExpression builds the
 * text handed to Visual Studio from a revision id and the user's message, and
 * PrintedByVisualStudio acts out Visual Studio's substitution of values and call stack. The parse
 * methods then read back the id, the call stack and the text and value segments. Further tests
 * cover the call-stack frame parser, the CSV time format and the Excel export of
 * TracepointDisplayMessage rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using DebuggerShared.Commands.Export;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Tracepoints;
using DebuggerShared.Visualizer.TracePoints.Exporters;
using OfficeOpenXml;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.Breakpoints
{
    /// <summary>
    /// A tracepoint's message is handed to Visual Studio in the generator's printed form; Visual Studio
    /// replaces each {expression} by its value and $CALLSTACK by the call stack, and the printed line is
    /// read back into the tracepoint's revision, the message's parts and the call stack.
    /// </summary>
    public class TracepointMessageTests
    {
        /// <summary>
        /// These are the only expressions the messages use; any other braced expression would throw
        /// KeyNotFoundException when printed.
        /// </summary>
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string> { { "order.Id", "42" }, { "total", "9.5" } };

        private static string PrintedByVisualStudio(string expression)
        {
            // The regex matches each {expression} without inner braces whose opening brace has no
            // backslash before it: in "set \{total} to {total}" only the second becomes "9.5".
            var withValues = Regex.Replace(expression, @"(?<!\\)\{([^{}]*)\}", m => Values[m.Groups[1].Value]);
            // The call stack ends in CRLF, and the test expects that line break back from
            // GetCallStackFromMessage.
            return withValues.Replace("$CALLSTACK", "Shop.Checkout()\r\n");
        }

        [Fact]
        public void PrintedMessageIsReadBackIntoTextAndValues()
        {
            // 7 is the revision id that GetIdFromMessage must find again in the printed line.
            var expression = DebuggerExpressionGenerator.GetExpression(7, "order {order.Id} costs {total}");
            var printed = PrintedByVisualStudio(expression);

            Assert.True(DebuggerExpressionGenerator.IsTracepointMessage(printed));
            Assert.Equal(7, DebuggerExpressionGenerator.GetIdFromMessage(printed));
            Assert.Equal("Shop.Checkout()\r\n", DebuggerExpressionGenerator.GetCallStackFromMessage(printed));
            // ExtractMessageFromRecievedMessage keeps only the message part of the printed line,
            // and BuildMessage splits it into segments.
            var segments = DebuggerExpressionGenerator.BuildMessage(DebuggerExpressionGenerator.ExtractMessageFromRecievedMessage(printed)).ToList();
            Assert.Equal(new[] { "order ", "42", " costs ", "9.5" }, segments.Select(s => s.Text));
            // Segments alternate here: literal text, then the value printed for an expression,
            // twice over.
            Assert.Equal(new[] { false, true, false, true }, segments.Select(s => s.IsValue));
        }

        [Fact]
        public void RawMessageIsRecoveredFromTheBreakpointsMessage()
        {
            var expression = DebuggerExpressionGenerator.GetExpression(3, "x = {x}");

            // ConvertParsedMessageToRawMessage works on the unprinted expression and gives back
            // the user's message with its braces.
            Assert.Equal("x = {x}", DebuggerExpressionGenerator.ConvertParsedMessageToRawMessage(expression));
        }

        [Fact]
        public void EscapedBraceIsTextNotAValue()
        {
            var printed = PrintedByVisualStudio(DebuggerExpressionGenerator.GetExpression(1, @"set \{total} to {total}"));

            var segments = DebuggerExpressionGenerator.BuildMessage(DebuggerExpressionGenerator.ExtractMessageFromRecievedMessage(printed)).ToList();
            // The escaped brace stays in the text segment with its backslash, so only "9.5" is a
            // value.
            Assert.Equal(new[] { @"set \{total} to ", "9.5" }, segments.Select(s => s.Text));
            Assert.Equal(new[] { false, true }, segments.Select(s => s.IsValue));
        }

        [Fact]
        public void OtherDebuggerOutputIsNoTracepointMessage()
        {
            const string output = "Loaded 'System.dll'. Symbols loaded.";

            Assert.False(DebuggerExpressionGenerator.IsTracepointMessage(output));
            Assert.Null(DebuggerExpressionGenerator.GetIdFromMessage(output));
            // Text that is not a tracepoint message comes back unchanged from
            // ConvertParsedMessageToRawMessage, and GetIdFromMessage gives null for it.
            Assert.Equal(output, DebuggerExpressionGenerator.ConvertParsedMessageToRawMessage(output));
        }

        [Fact]
        public void CallStackFrameIsReadIntoMethodTypeAndParameterTypes()
        {
            // The last dotted name before the parenthesis becomes the method, the part before it
            // the type, and the parameter list is split at commas with the spaces dropped.
            var frame = new DebuggerShared.Visualizer.TracePoints.TracepointStackFrame("Shop.Checkout(System.DateTime, int)");

            Assert.Equal("Checkout", frame.MethodOrPropertyName);
            Assert.Equal("Shop", frame.MethodType);
            Assert.Equal(new[] { "System.DateTime", "int" }, frame.ParametersTypes);
        }

        [Fact]
        public void ExportedTimesTellMorningFromAfternoon()
        {
            var settings = new SolvaVexFormatSettings();
            // 9:15:30 and 21:15:30 differ by exactly twelve hours, so the two strings can differ
            // only if the format tells morning from afternoon.
            var morning = new DateTime(2024, 3, 5, 9, 15, 30);

            Assert.NotEqual(SolvaVexFormatHelper.FormatCsvData(null, morning, settings),
                SolvaVexFormatHelper.FormatCsvData(null, morning.AddHours(12), settings));
        }

        /// <summary>
        /// A tracepoint whose message has no text prints only its header and call stack: exported to Excel, its
        /// row has an empty message beside the others. (The manager is made without its constructor, which
        /// subscribes to Visual Studio's breakpoints; the messages read only its strings and its tracepoints.)
        /// </summary>
        [Fact]
        public void AMessageWithNoTextIsExportedToExcelAsAnEmptyMessage()
        {
            // Only the two fields the display messages read are set: the string intern pool and an
            // empty tracepoint dictionary.
            var manager = (TracepointsManager)FormatterServices.GetUninitializedObject(typeof(TracepointsManager));
            typeof(TracepointsManager).GetField("_stringInternMechanism", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, new StringInternPool());
            typeof(BreakpointsManagerBase<TracepointInfo>).GetField("_breakpoints", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(manager, new Dictionary<BreakpointIdentifier, TracepointInfo>());
            // Select's index becomes the revision id: the empty message gets id 0 and the other id
            // 1.
            var messages = new[] { "", "order {order.Id} costs {total}" }
                .Select((message, id) => new TracepointDisplayMessage(PrintedByVisualStudio(DebuggerExpressionGenerator.GetExpression(id, message)), 1, 2, manager)).ToList();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                // ExportToExcel is static and non-public, so it is found through reflection by its
                // exact parameter types and invoked with no target.
                typeof(TracepointExporter).GetMethod("ExportToExcel", BindingFlags.Static | BindingFlags.NonPublic, null,
                        new[] { typeof(string), typeof(IReadOnlyCollection<TracepointDisplayMessage>), typeof(ExportProgressReport) }, null)
                    .Invoke(null, new object[] { file, messages, new ExportProgressReport() });

                using (var package = new ExcelPackage(new FileInfo(file)))
                {
                    var sheet = package.Workbook.Worksheets["Tracepoints Output"];
                    // The messages land in rows 2 and 3 in list order, with the message text in
                    // column 4: the empty message gives an empty cell, the other its values
                    // substituted.
                    Assert.Equal(string.Empty, sheet.Cells[2, 4].Text);
                    Assert.Equal("order 42 costs 9.5", sheet.Cells[3, 4].Text);
                }
            }
            finally
            {
                // The temporary workbook is deleted even when an assertion above fails.
                File.Delete(file);
            }
        }
    }
}
