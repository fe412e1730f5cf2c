/*
 * Sends the strings queued on the operation's MessagesToSend over a memory-mapped file channel, on
 * a background task, until disposed.
 */
using MemoryMessagePipe;
using SolvaVex.Infrastructure.Common.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public class SkipPropertyRequestSender : IDisposable
    {
        readonly MemoryMappedFileMessageSender _sender;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public SkipPropertyRequestSender(string skipSignalName, SerializeObjectGraphOperation operation)
        {
            _sender = new MemoryMappedFileMessageSender(skipSignalName);
            var token = _cts.Token;
            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    // GetConsumingEnumerable blocks while the queue is empty and removes each item
                    // as it yields it; cancelling the token makes it throw
                    // OperationCanceledException, which ends the task.
                    foreach (var item in operation.MessagesToSend.GetConsumingEnumerable(token))
                    {
                        var currentString = item;
                        _sender.SendMessage(stream => stream.WriteString(currentString));
                    }
                }
            }, token);
        }

        /// <summary>
        /// Cancels the sending loop before disposing the sender it writes through.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _sender?.Dispose();
        }
    }
}
