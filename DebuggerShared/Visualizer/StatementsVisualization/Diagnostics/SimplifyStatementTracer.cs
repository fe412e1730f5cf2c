/*
 * Writes a plain-text trace of each statement visualization, and of errors logged while the
 * debugger is at a break, to a file kept per module and per process. Tracing happens only when the
 * integration test environment variable is set and the instance runs under the Exp root suffix.
 * Each write opens the file in append mode and closes it again, so entries from separate calls
 * build up in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.StatementsVisualization.Diagnostics
{
    public class SimplifyStatementTracer
    {
        private readonly DebugController _debugController;
        private readonly IVsProperties _vsProperties;

        public SimplifyStatementTracer(DebugController debugController, IVsProperties vsProperties)
        {
            _debugController = debugController;
            _vsProperties = vsProperties;
            // The trace condition is checked only here, so error logging is hooked up once per
            // instance, and later changes to the environment neither add nor remove it.
            RegisterToError();
        }

        private void RegisterToError()
        {
            if (!ShouldTraceStatement())
                return;

            ErrorNotificationLogger.ErrorOccured += HandleError;
        }

        private void HandleError(object sender, LoggingEventArgs e)
        {
            // GetTraceFileName reads the module from BreakStateData, so without a break state
            // there is no file name and the error is dropped.
            if (_debugController.BreakStateData == null)
                return;

            // Disposing the writer closes the stream, so the file is not held open between
            // entries.
            using (StreamWriter writer = GetWriter())
            {
                writer.WriteLine("Error occurred: " + e.LoggingEvent.ExceptionObject.GetType().FullName + " " + e.LoggingEvent.ExceptionObject.Message);
            }
        }

        public void DumpStatement(SyntaxNode statementNode, StatementVisualizationResult result)
        {
            // NOTE Testing environment only ******************
            if (!ShouldTraceStatement())
                return;

            using (StreamWriter writer = GetWriter())
            {
                writer.WriteLine("Statement: {0}", statementNode);
                WriteExpressions(writer, result.ExpressionValues);
                WriteUnevaluatedExpressions(writer, result.UnevaluatedNodes);
                // The expression headers are written even when their lists are empty, but the
                // failure line appears only for results that did not succeed.
                if (!result.Succeeded)
                {
                    WriteFailedVisualization(writer, result.FailureReason);
                }

                // A line of 50 dashes ends each entry, which keeps consecutive statements apart in
                // the appended file.
                writer.WriteLine(new string('-', 50));
            }
        }

        private StreamWriter GetWriter()
        {
            // FileMode.Append creates the file if it is missing and writes at its end, so earlier
            // entries are kept.
            return new StreamWriter(File.Open(GetTraceFileName(), FileMode.Append, FileAccess.Write));
        }

        private void WriteExpressions(StreamWriter writer, IEnumerable<ExpressionWithValue> expressionValues)
        {
            writer.WriteLine("Expressions:");
            foreach (var expression in expressionValues)
            {
                writer.WriteLine(expression);
            }
        }

        private void WriteUnevaluatedExpressions(StreamWriter writer, IEnumerable<SyntaxNode> unevaluatedExpressions)
        {
            writer.WriteLine("Unevaluated expressions:");
            foreach (var unevaluatedExpression in unevaluatedExpressions)
            {
                writer.WriteLine(unevaluatedExpression.ToString());
            }
        }

        private void WriteFailedVisualization(StreamWriter writer, string failureReason)
        {
            writer.WriteLine("Evaluation failed: {0}", failureReason);
        }

        /// <summary>
        /// Check if we are being run from the integration test framework. If we are, we want to store additional debug data.
        /// </summary>
        public bool ShouldTraceStatement()
        {
            // Both conditions must hold: the variable needs some non-whitespace text, and the root
            // suffix must equal Exp in any letter case, so "exp" passes but "Exp1" does not.
            return !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("SOLVAVEX_INTEGRATION_TEST")) &&
                   _vsProperties.RootSuffix.Equals("Exp", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// This method is virtual, so a derived class can send the trace to another file.
        /// </summary>
        protected virtual string GetTraceFileName()
        {
            string directory = Path.Combine(Consts.TempFolder, "SimplifyTrace");
            // CreateDirectory does nothing if the folder already exists, so it can run before
            // every write.
            Directory.CreateDirectory(directory);

            var process = VisualStudioServices.DteDebugger.CurrentProcess;
            // For module C:\app\Foo.exe in process 1234, the result is
            // SimplifyTrace\Simplify-Foo-1234.txt under the temp folder.
            return Path.Combine(directory, string.Format("Simplify-{0}-{1}.txt", Path.GetFileNameWithoutExtension(_debugController.BreakStateData.StackFrame.Module), process.ProcessID));
        }
    }
}
