/*
 * Exercises a memory-mapped message pipe whose sender and receiver open the same name and write
 * and read through stream callbacks. A send blocks until the receiver has taken the previous
 * message, and disposing a blocked receiver releases it as a cancelled receive.
 */
using System;
using System.Threading.Tasks;
using MemoryMessagePipe;
using SolvaVex.Infrastructure.Common.Extensions;
using Xunit;

namespace Tests.WatchTree
{
    /// <summary>
    /// The memory-mapped pipe that carries property names and skip requests between the debugger and the
    /// debuggee's serializer.
    /// </summary>
    public class MessagePipeTests
    {
        /// <summary>
        /// A fresh GUID per test keeps parallel tests from sharing one pipe.
        /// </summary>
        private static string NewPipeName() => "SolvaVexTestPipe_" + Guid.NewGuid().ToString("N");

        [Fact]
        public void MessagesArriveInOrderAtTheOtherEnd()
        {
            var name = NewPipeName();
            using (var receiver = new MemoryMappedFileMessageReceiver(name))
            using (var sender = new MemoryMappedFileMessageSender(name))
            {
                // The sends run on another task because the second send blocks until the first
                // message is received.
                var sending = Task.Run(() =>
                {
                    sender.SendMessage(stream => stream.WriteString("Customer.Orders"));
                    // Non-ASCII characters check that WriteString and ReadString round-trip more
                    // than ASCII.
                    sender.SendMessage(stream => stream.WriteString("Customer.Name ünïcode"));
                });

                Assert.Equal("Customer.Orders", receiver.ReceiveMessage(stream => stream.ReadString()));
                Assert.Equal("Customer.Name ünïcode", receiver.ReceiveMessage(stream => stream.ReadString()));
                Assert.False(receiver.LastMessageWasCancelled);
                Assert.True(sending.Wait(5000));
            }
        }

        [Fact]
        public void AWaitingReceiverIsReleasedWhenDisposed()
        {
            var receiver = new MemoryMappedFileMessageReceiver(NewPipeName());
            var receiving = Task.Run(() => receiver.ReceiveMessage(stream => stream.ReadString()));

            // With no sender, the receive is still blocked after 200 ms.
            Assert.False(receiving.Wait(200));
            receiver.Dispose();

            Assert.True(receiving.Wait(5000));
            // A cancelled receive returns null and sets LastMessageWasCancelled.
            Assert.Null(receiving.Result);
            Assert.True(receiver.LastMessageWasCancelled);
        }

        [Fact]
        public void ASenderWaitsUntilTheReceiverTookThePreviousMessage()
        {
            var name = NewPipeName();
            using (var receiver = new MemoryMappedFileMessageReceiver(name))
            using (var sender = new MemoryMappedFileMessageSender(name))
            {
                // The first send returns at once, although nothing has been received yet.
                sender.SendMessage(stream => stream.WriteString("first"));
                var second = Task.Run(() => sender.SendMessage(stream => stream.WriteString("second")));

                // The second send stays blocked until the first message is read below.
                Assert.False(second.Wait(200));
                Assert.Equal("first", receiver.ReceiveMessage(stream => stream.ReadString()));
                Assert.True(second.Wait(5000));
                Assert.Equal("second", receiver.ReceiveMessage(stream => stream.ReadString()));
            }
        }
    }
}
