/*
 * Receives property names from a memory-mapped file channel on a background task and passes each
 * one to the operation until disposed.
 */
using System;
using MemoryMessagePipe;
using SolvaVex.Infrastructure.Common.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public class PropertyNameCollector : IDisposable
    {
        readonly MemoryMappedFileMessageReceiver _receiver;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public PropertyNameCollector(string name, SerializeObjectGraphOperation operation)
        {
            _receiver = new MemoryMappedFileMessageReceiver(name);
            var token = _cts.Token;
            // If the token is already cancelled when StartNew runs, the task never starts.
            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    // Blocks until a message arrives; a null or cancelled message is replaced by a
                    // fixed status text, so the operation still receives something.
                    var propertyName = _receiver.ReceiveMessage(sream => sream.ReadString());
                    if (propertyName == null || _receiver.LastMessageWasCancelled)
                    {
                        propertyName = "Finalizing operation. Please wait...";
                    }

                    operation.ProcessIncomingMessage(propertyName);
                }
            }, token);
        }

        /// <summary>
        /// The loop checks the token only before each receive, so a task blocked in ReceiveMessage
        /// notices cancellation only after the call returns.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _receiver?.Dispose();
        }
    }
}
