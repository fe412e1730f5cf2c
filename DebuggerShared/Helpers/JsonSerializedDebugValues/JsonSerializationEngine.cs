/*
 * Serializes a debugger expression's object graph into a temporary JSON file inside the debugged
 * process, and reads that file back while the debuggee is still writing it. For each request, a
 * background task starts reading first, and the calling thread then drives the serialization in
 * the debuggee. The two sides share only a SerializeAndDeserializeContext, which holds the current
 * file path, the running operation's cancellation handle and a flag to read again. The latest
 * SerializeObjectGraphOperation is kept in a field so the reading side can use its cancellation
 * event and timeout flag. Temporary files are deleted only after the reading task has been waited
 * on.
 */
using DebuggerShared.Commands.Export;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.UI;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public class JsonSerializationEngine : IDisposable
    {
        /// <summary>
        /// Passed into every JsonDebugPropertyConverter that ToDebugProperty creates.
        /// </summary>
        private readonly SemanticPosition _semanticPosition;
        /// <summary>
        /// One pool is shared by every read this instance makes, so strings repeated across
        /// requests come from the same pool.
        /// </summary>
        private readonly StringInternPool _stringInternPool = new StringInternPool();
        /// <summary>
        /// Replaced on each SerializeInDebugeeInternal call. The reading task takes its
        /// cancellation handle and timeout flag from here on another thread, so the value it sees
        /// is whichever operation was stored last.
        /// </summary>
        private SerializeObjectGraphOperation _serializeObjectGraphOperation;
        /// <summary>
        /// ShowMessageBox closes this window and then puts a new controller here, so later progress
        /// starts from a fresh controller.
        /// </summary>
        private FetchProgressWindowController _windowController = new FetchProgressWindowController();

        public JsonSerializationEngine(SemanticPosition semanticPosition)
        {
            _semanticPosition = semanticPosition;
        }

        ~JsonSerializationEngine()
        {
            Dispose();
        }

        /// <summary>
        /// Reads only to feed the indexer, and builds no DebugValue. Serialization uses the
        /// caller's timeout and shows no progress window, because isForLameSearch is true. The
        /// reading task gets timeout plus one second to finish before the files are deleted. Every
        /// failure is swallowed.
        /// </summary>
        public void SerializeAndDeserializeForLameSearch(SerializeValueRequest request, LuceneIndexer indexer, int timeout, bool serializeOnlyFieldsAndProps)
        {
            using (new TraceStopWatch("Lame search"))
            {
                var context = new SerializeAndDeserializeContext();

                Task task;
                // The reader must start before serialization so it can consume the file as it
                // grows. ToDebugProperty polls until the file appears.
                task = Task.Run(() =>
                {
                    try
                    {
                        DeserializeForIndexingOnly(context, request.InternalName, indexer);
                    }
                    catch (Exception e)
                    {
                        // Ends indexing when reading throws.
                        indexer.EndIndexing();
                    }
                });

                try
                {
                    var result = SerializeInternal(request.Expression, request.ObjectGraphDepth, context, timeout, serializeOnlyFieldsAndProps, true);
                }
                catch (Exception e)
                {

                }
                finally
                {
                    try
                    {
                        // The reader opens the file without delete sharing, so File.Delete would
                        // fail while it is still open. Waiting first lets the deletion go through.
                        task.Wait(timeout + 1000);

                        // GetAllFilePaths also returns files abandoned by context.Reset.
                        DeleteFiles(context.GetAllFilePaths());
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Handles the requests in order and returns false at the first failure. serializedValues
        /// then holds only the values added before it. The finally block runs on every exit,
        /// exceptions included: it closes the progress window and marks the last operation's
        /// message queue as complete.
        /// </summary>
        public bool SerializeAndDeserialize(IEnumerable<SerializeValueRequest> requests, out List<DebugValue> serializedValues, LuceneIndexer indexer = null, bool serializeOnlyFieldsAndProps = false)
        {
            try
            {
                serializedValues = new List<DebugValue>();
                foreach (var request in requests)
                {
                    if (!SerializeAndDeserialize(request, out DebugValue value, indexer, serializeOnlyFieldsAndProps)) return false;
                    serializedValues.Add(value);
                }
                return true;
            }
            finally
            {
                _windowController.CloseWindow();
                _serializeObjectGraphOperation?.CompleteAddingMessages();
            }
        }

        /// <summary>
        /// Per-request flow. A background task turns the JSON into a DebugValue while
        /// SerializeInternal runs in the debuggee on this thread with a 30 second timeout. If
        /// serialization fails, pending indexing is cancelled and false is returned. Otherwise this
        /// thread blocks on the reader's result, which is null if reading threw.
        /// </summary>
        private bool SerializeAndDeserialize(SerializeValueRequest request, out DebugValue result, LuceneIndexer indexer, bool serializeOnlyFieldsAndProps)
        {
            result = null;
            var context = new SerializeAndDeserializeContext();
            Task task = null;
            try
            {
                // Carries the reader's value back to this thread. The reader completes it with
                // null on error rather than with an exception, so reading .Result below does not
                // throw for read failures.
                var deserializeTcs = new TaskCompletionSource<DebugValue>();
                task = Task.Run(() =>
                {
                    try
                    {
                        var value = DeserializeInDebugger(context, request.InternalName, indexer);
                        // context.Reset sets this flag when the serialization has to rerun with
                        // all threads running. The first value comes from the abandoned file, so
                        // the indexer is reset and the new path in context.Filepath is read.
                        if (context.ShouldDeserializeAgain)
                        {
                            indexer?.Reset();
                            value = DeserializeInDebugger(context, request.InternalName, indexer);
                        }
                        deserializeTcs.SetResult(value);
                    }
                    catch (Exception e)
                    {
                        // Timeouts raised by the debugger's own evaluation are logged without an
                        // error notification. Any other failure is shown.
                        if (!_serializeObjectGraphOperation.IsTimeoutDuringVsSDKEvaluation)
                        {
                            ErrorNotificationLogger.LogException(e);
                        }
                        else
                        {
                            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"VSSDKEvaluation returned with Timeout", e);
                        }
                        deserializeTcs.SetResult(null);
                    }
                });

                // The 30_000 ms timeout is passed through into the call evaluated in the debuggee.
                if (!SerializeInternal(request.Expression, request.ObjectGraphDepth, context, 30_000, serializeOnlyFieldsAndProps))
                {
                    indexer?.CancelIndexingPendingTasks();
                    return false;
                }

                // Blocks until the reader task completes the source.
                result = deserializeTcs.Task.Result;
                return true;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
                return false;
            }
            finally
            {
                try
                {
                    // Allows the reader up to 60 seconds before the files are deleted, since an
                    // open file cannot be deleted.
                    task?.Wait(60000);
                    DeleteFiles(context.GetAllFilePaths());
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Skips null paths and ignores each file's failure, so one file that cannot be deleted
        /// does not stop the rest.
        /// </summary>
        private void DeleteFiles(List<string> list)
        {
            foreach (var path in list)
            {
                try
                {
                    if (path != null)
                        File.Delete(path);
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// filePath is captured from a new context before serialization runs.
        /// </summary>
        public bool Serialize(string expression, int objectGraphDepth, out string filePath)
        {
            var context = new SerializeAndDeserializeContext();
            filePath = context.Filepath;
            return Serialize(expression, objectGraphDepth, context);
        }

        /// <summary>
        /// Closes the progress window whether serialization succeeds, fails or throws.
        /// </summary>
        public bool Serialize(string expression, int objectGraphDepth, SerializeAndDeserializeContext context)
        {
            try
            {
                return SerializeInternal(expression, objectGraphDepth, context);
            }
            finally
            {
                _windowController.CloseWindow();
            }
        }

        /// <summary>
        /// The shim must be loaded into the debuggee before anything is evaluated. If loading
        /// fails, false is returned at once. A timeout of -1 is forwarded as is.
        /// </summary>
        private bool SerializeInternal(string expression, int objectGraphDepth, SerializeAndDeserializeContext context, int timeout = -1, bool serializeOnlyFieldsAndProps = false, bool isForLameSearch = false)
        {
            if (!InjectShimDLL()) return false;
            if (!SerializeInDebugee(expression, objectGraphDepth, context, timeout, serializeOnlyFieldsAndProps, isForLameSearch)) return false;
            return true;
        }

        /// <summary>
        /// Shared between the serializing thread and the reading task.
        /// </summary>
        public class SerializeAndDeserializeContext
        {
            /// <summary>
            /// Paths left behind by Reset, kept so GetAllFilePaths can return them for deletion.
            /// </summary>
            List<string> _previousFilePaths = new List<string>();

            public string Filepath { get; set; }
            /// <summary>
            /// Set by SerializeInDebugeeInternal to the running operation's handle. Reset signals
            /// it.
            /// </summary>
            public EventWaitHandle CancellationRequested { get; set; }
            public bool ShouldDeserializeAgain { get; set; }

            /// <summary>
            /// Each default-constructed context gets its own new temp path.
            /// </summary>
            public SerializeAndDeserializeContext() : this(GenerateJsonFileName())
            {

            }

            public SerializeAndDeserializeContext(string filepath)
            {
                Filepath = filepath;
            }

            /// <summary>
            /// Returns a new list, so callers never change the internal one. The current path comes
            /// last: after one Reset the result is [first path, second path].
            /// </summary>
            public List<string> GetAllFilePaths()
            {
                return new List<string>(_previousFilePaths){Filepath};
            }

            /// <summary>
            /// Used before rerunning serialization. It marks that a second read is needed and
            /// remembers the old file for deletion. It then moves to a fresh path and signals the
            /// old operation's handle, so a reader waiting at the end of the old file stops.
            /// </summary>
            public void Reset()
            {
                ShouldDeserializeAgain = true;
                _previousFilePaths.Add(Filepath);
                Filepath = GenerateJsonFileName();
                CancellationRequested?.Set();
            }
        }

        /// <summary>
        /// Reads whatever file the context points at when called. After a Reset, that is the new
        /// path.
        /// </summary>
        public DebugValue DeserializeInDebugger(SerializeAndDeserializeContext context, string rootName, LuceneIndexer indexer = null)
        {
            var jsonPath = context.Filepath;
            return new DebugValue(ToDebugProperty(rootName, _stringInternPool, jsonPath, null, indexer), true);
        }

        /// <summary>
        /// Same traversal as DeserializeInDebugger, but the result is discarded. The call only
        /// matters for what the converter passes to the indexer.
        /// </summary>
        public void DeserializeForIndexingOnly(SerializeAndDeserializeContext context, string rootName, LuceneIndexer indexer)
        {
            var jsonPath = context.Filepath;
            ToDebugProperty(rootName, _stringInternPool, jsonPath, null, indexer);
        }

        /// <summary>
        /// Builds a serializer whose only converter is a JsonDebugPropertyConverter and reads the
        /// file while it may still be growing. It polls for the file every 200 ms up to retries
        /// times; the default 15 gives about 3 seconds. Then it opens the file regardless, so a
        /// file that is still absent surfaces as an exception from FileStream. ReadWrite sharing
        /// lets the debuggee keep writing.
        /// </summary>
        public JsonDebugProperty ToDebugProperty(string rootName, StringInternPool stringInternPool, string jsonPath, ExportProgressReport progressReport = null, LuceneIndexer indexer = null, int retries = 15)
        {
            stringInternPool = stringInternPool ?? new StringInternPool();
            var jsonDebugPropertyConverter = new JsonDebugPropertyConverter(rootName, stringInternPool, _semanticPosition, indexer, progressReport);
            var serializer = Newtonsoft.Json.JsonSerializer.CreateDefault(new JsonSerializerSettings { Converters = new JsonConverter[] { jsonDebugPropertyConverter } });

            int retryCounter = 0;
            while (!File.Exists(jsonPath) && retryCounter++ < retries) //hack for wait for serialization
            {
                Thread.Sleep(200);
            }

            using (var fileStream = new FileStream(jsonPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var streamReader = new StreamReader(fileStream))
            {
                ManualResetEvent ownedCancelRequested = null;
                // With an operation present, reading waits at the end of the file until that
                // operation's handle is signaled or closed. Without one, a local event created
                // already signaled makes the first end of file final. Only that local event is
                // disposed here.
                var cancelRequested = _serializeObjectGraphOperation != null ? _serializeObjectGraphOperation.CancellationRequested : (ownedCancelRequested = new ManualResetEvent(true));
                try
                {
                    var reader = new SolvaVexJsonTextReader(streamReader, cancelRequested);
                    return serializer.Deserialize<JsonDebugProperty>(reader);
                }
                finally
                {
                    ownedCancelRequested?.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads the shim from this assembly's location. The two known failure types show a message
        /// and return false. Any other exception propagates.
        /// </summary>
        private static bool InjectShimDLL()
        {
            try
            {
                DebuggerShimLoader.LoadShim(Consts.GetAssemblyPathByType(typeof(JsonSerializationEngine)));
                return true;
            }
            catch (SolvaVexException)
            {
                SolvaVexMessageBoxWindow.Show("Failed to fetch object data", "Unable to fetch object data. Make sure the debugged process has sufficient privileges.", MessageBoxButton.OK);
            }
            catch (FuncEvalTimedOutException)
            {
                SolvaVexMessageBoxWindow.Show("Failed to fetch object data", "Unable to fetch object data because a previous function evaluation timed out.\nPerform a Step Over and try again.", MessageBoxButton.OK);
            }
            return false;
        }

        /// <summary>
        /// The finally block disposes the operation's handle. The reader treats a closed handle as
        /// cancelled, so this also releases a reader waiting at the end of the file once
        /// serialization is over.
        /// </summary>
        private bool SerializeInDebugee(string expression, int objectGraphDepth, SerializeAndDeserializeContext context, int timeout, bool serializeOnlyFieldsAndProps, bool isForLameSearch = false)
        {
            try
            {
                return SerializeInDebugeeInternal(expression, objectGraphDepth, context, timeout, serializeOnlyFieldsAndProps, isForLameSearch);
            }
            finally
            {
                _serializeObjectGraphOperation?.CancellationRequested?.Dispose();
            }
        }

        /// <summary>
        /// Creates a new operation for the context's current path and publishes its handle on the
        /// context. It then runs the operation and turns each failing result into telemetry and, in
        /// some cases, a message. Only Completed returns true.
        /// </summary>
        private bool SerializeInDebugeeInternal(string expression, int objectGraphDepth, SerializeAndDeserializeContext context, int timeout, bool serializeOnlyFieldsAndProps, bool isForLameSearch = false)
        {
            var jsonPath = context.Filepath;
            _serializeObjectGraphOperation = new SerializeObjectGraphOperation(expression, jsonPath, objectGraphDepth, false, timeout, serializeOnlyFieldsAndProps, isForLameSearch);
            context.CancellationRequested = _serializeObjectGraphOperation.CancellationRequested;

            // The lame search path shows no progress window.
            if(!isForLameSearch)
            {
                _windowController.ShowOrUpdateProgressWindow(_serializeObjectGraphOperation);
            }
            var result = _serializeObjectGraphOperation.Perform();
            // Checked before the switch, so a user cancellation records no telemetry and shows no
            // message.
            if (_serializeObjectGraphOperation.Cancelled)
            {
                return false;
            }
            switch (result)
            {
                case SerializationResult.TerminatedDueToStackOverflow:
                    // The exit code is written as eight hex digits, e.g. 255 becomes 0x000000FF.
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.JsonSerializationTerminatedWithStackOverflowException,
                        new Dictionary<string, string>
                        {
                            ["ExitCode"] = $"0x{_serializeObjectGraphOperation.ExitCode:X8}",
                            ["FailedProperty"] = _serializeObjectGraphOperation.FailedProperty
                        });
                    // The message is shown only when the debuggee reported which property failed.
                    // Telemetry is recorded either way.
                    if (!string.IsNullOrWhiteSpace(_serializeObjectGraphOperation.FailedProperty))
                    {
                        ShowMessageBox("StackOverflowException Detected",
                        "<p>During inspection, one of the properties threw a <em>StackOverflowException</em>, which resulted in abnormal program termination.</p>" +
                        $"<p>The offending property was: <strong>{_serializeObjectGraphOperation.FailedProperty.EscapeHtml()}</strong>.</p> " +
                        "<p>We recommend you fix this property to prevent it from throwing this exception in the future. " +
                        "You can exclude this property from inspection by decorating it with the <em>[DebuggerBrowsable(DebuggerBrowsableState.Never)]</em> attribute. </p>",
                            MessageBoxButton.OK, true);
                    }
                    break;
                case SerializationResult.TerminatedWithErrorDuringEvaluation:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.JsonSerializationTerminatedWithError,
                        new Dictionary<string, string>
                        {
                            ["ExitCode"] = $"0x{_serializeObjectGraphOperation.ExitCode:X8}",
                            ["FailedProperty"] = _serializeObjectGraphOperation.FailedProperty
                        });
                    if (!string.IsNullOrWhiteSpace(_serializeObjectGraphOperation.FailedProperty))
                    {
                        ShowMessageBox("Operation Failed",
                        $"<p>During inspection, one of the properties caused an error, which resulted in abnormal program termination with error code <a href=\"http://www.google.com/search?q=0x{_serializeObjectGraphOperation.ExitCode.ToString("x8")}\">0x{_serializeObjectGraphOperation.ExitCode.ToString("x8")}</a>.</p>" +
                        $"<p>The offending property was: <strong>{_serializeObjectGraphOperation.FailedProperty.EscapeHtml()}</strong>.</p> ",
                            MessageBoxButton.OK, true);
                    }
                    break;
                case SerializationResult.TerminatedDuringEvaluation:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.JsonSerializationTerminatedWithError);
                    ShowMessageBox("Operation Failed", "Operation failed because the program terminated during evaluation.");
                    break;
                case SerializationResult.Canceled:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.JsonSerializationCanceled);
                    break;
                case SerializationResult.TimedOut:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.JsonSerializationTimedOut, new Dictionary<string, string>
                    {
                        ["Last Property"] = _serializeObjectGraphOperation.LastSeenProperty
                    });
                    // Timeouts are silent for the lame search.
                    if (!isForLameSearch) ShowMessageBox("Operation Timed Out", "The operation failed because a time-out occured while retrieving the object's data.\nConsider decreasing the depth of the search via SolvaVex → Options.");
                    break;
                case SerializationResult.FailedDueToExceptionInUserCode:
                    ShowMessageBox("SolvaVex", $"Failed to fetch object data.\nAn exception occured while evaluating the expression:\n{expression}");
                    break;
                // Reset switches the context to a new file and releases the reader of the old one.
                // The old operation is disposed, and the call repeats with
                // serializeOnlyFieldsAndProps forced to true.
                case SerializationResult.AllowAllThreadToRunRequired:
                    context.Reset();
                    _serializeObjectGraphOperation.Dispose();
                    return SerializeInDebugeeInternal(expression, objectGraphDepth, context, timeout, true, isForLameSearch);
            }

            // Every case other than Completed, including Canceled and TimedOut, ends here as
            // false.
            return result == SerializationResult.Completed;
        }

        /// <summary>
        /// Closes the progress window before the modal box opens, then installs a new controller
        /// for later progress.
        /// </summary>
        private MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton buttons = MessageBoxButton.OK, bool isHtml = false)
        {
            _windowController.CloseWindow();
            var result = isHtml ?
                SolvaVexMessageBoxWindow.ShowHtml(title, text, null, null, buttons) :
                SolvaVexMessageBoxWindow.Show(title, text, buttons);
            _windowController = new FetchProgressWindowController();
            return result;
        }

        /// <summary>
        /// Each call gives a new unique path in the temp folder, built from a fresh GUID.
        /// </summary>
        public static string GenerateJsonFileName() => Path.Combine(Consts.TempFolder, $"SolvaVexObjectDump_{Guid.NewGuid()}.bin");

        /// <summary>
        /// Export path: reads a given file with progress reporting and no indexer.
        /// </summary>
        public DebugValue DeserializeInDebugger(string jsonPath, string rootName, ExportProgressReport progressReport)
        {
            return new DebugValue(ToDebugProperty(rootName, _stringInternPool, jsonPath, progressReport), true);
        }

        /// <summary>
        /// Clearing the field means a later ToDebugProperty creates its own pre-signaled event
        /// instead of using a disposed operation.
        /// </summary>
        public void Dispose()
        {
            _serializeObjectGraphOperation?.Dispose();
            _serializeObjectGraphOperation = null;
        }
    }

    /// <summary>
    /// One progress message from the debuggee, marked when it names the property being inspected.
    /// </summary>
    public struct MessageInfo
    {
        public readonly string MessageBody;
        public readonly bool IsProperty;

        MessageInfo(string messageBody, bool isProperty)
        {
            MessageBody = messageBody;
            IsProperty = isProperty;
        }

        /// <summary>
        /// Lets a MessageInfo be added to the string queue directly, as Cancel does with Finish.
        /// </summary>
        public static implicit operator string (MessageInfo info)
        {
            return info.MessageBody;
        }
        /// <summary>
        /// Sentinel that Cancel adds to the outgoing queue.
        /// </summary>
        public static readonly MessageInfo Finish = new MessageInfo("OZ_FINISH", false);
        
        /// <summary>
        /// For example, "OZ_PROP:Customer.Orders" gives the body "Customer.Orders" with IsProperty
        /// true. A null or whitespace message gives a fixed "preparing" text. Anything else is kept
        /// unchanged, with IsProperty false.
        /// </summary>
        public static MessageInfo ParseMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return new MessageInfo("Preparing to inspect values. This might take a few moments...", false);
            if (message.StartsWith("OZ_PROP:"))
                return new MessageInfo(message.Substring("OZ_PROP:".Length), true);
            return new MessageInfo(message,false);
        }
    }
}
