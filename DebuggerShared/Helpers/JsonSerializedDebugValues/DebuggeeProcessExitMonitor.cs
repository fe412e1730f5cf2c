/*
 * Watches a debuggee process and, when it exits, writes the exit code and a shared-memory string
 * into the SerializeObjectGraphOperation. The shared string is opened under the operation's
 * PropertyTailName when the monitor is built. It is read only on exit, so it holds the last value
 * the other side wrote. Non-zero codes are logged and then classified: the stack overflow code
 * sets IsErrorCodeStackOverflow, and every other non-zero code sets IsTerminatedAbnormally.
 */
using System.Collections.Concurrent;
using DebuggerShared.Services.ErrorNotification;
using MemoryMessagePipe;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public class DebuggeeProcessExitMonitor : ProcessExitMonitor
    {
        private const uint StackOverflowExceptionCode = 0x800703E9;
        private readonly SerializeObjectGraphOperation _operation;
        private readonly Services.SharedString _sharedString;

        public DebuggeeProcessExitMonitor(int processId, SerializeObjectGraphOperation operation) : base(processId)
        {
            _operation = operation;
            _sharedString = new Services.SharedString(operation.PropertyTailName);
        }

        protected override void OnProcessExited(uint exitCode)
        {
            _operation.ExitCode = exitCode;
            _operation.FailedProperty = _sharedString.ReadString();

            if (_operation.ExitCode != 0)
            {
                LogErrorCode(_operation.ExitCode, _operation.FailedProperty);
            }

            // The two flags are mutually exclusive, and exit code 0 sets neither.
            switch (_operation.ExitCode)
            {
                case 0:
                    break;
                case StackOverflowExceptionCode:
                    IsErrorCodeStackOverflow = true;
                    break;
                default:
                    IsTerminatedAbnormally = true;
                    break;
            }
        }

        private void LogErrorCode(uint exitCode, string failedPropertyName)
        {
            // X8 pads to eight uppercase hex digits; 255 is logged as 0x000000FF.
            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                $"Debuggee terminated abnormally with exit code 0x{exitCode:X8}. Failed property was {failedPropertyName}");
        }

        public bool IsErrorCodeStackOverflow { get; private set; }
        public bool IsTerminatedAbnormally { get; private set; }

        /// <summary>
        /// Also disposes the shared string opened in the constructor, after the base monitor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _sharedString.Dispose();
        }
    }
}
