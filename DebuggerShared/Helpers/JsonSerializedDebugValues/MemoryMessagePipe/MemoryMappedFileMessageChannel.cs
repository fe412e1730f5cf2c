using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace MemoryMessagePipe
{
    /// <summary>
    /// One end of a one-way message pipe between two processes: a named memory-mapped file holding one message
    /// (its length, then its bytes) and two named events, "written" (a message waits) and "read" (the slot is free).
    /// </summary>
    public abstract class MemoryMappedFileMessageChannel : IDisposable
    {
        private const long Capacity = 1024 * 1024;

        private readonly MemoryMappedFile _file;
        protected readonly EventWaitHandle MessageWritten;
        protected readonly EventWaitHandle MessageRead;
        protected readonly ManualResetEvent Disposed = new ManualResetEvent(false);

        protected MemoryMappedFileMessageChannel(string name)
        {
            _file = MemoryMappedFile.CreateOrOpen(name, Capacity);
            MessageWritten = new EventWaitHandle(false, EventResetMode.AutoReset, name + "_MessageWritten");
            MessageRead = new EventWaitHandle(true, EventResetMode.AutoReset, name + "_MessageRead");
        }

        protected void WriteMessage(byte[] message)
        {
            using (var view = _file.CreateViewStream())
            using (var writer = new BinaryWriter(view))
            {
                writer.Write(message.Length);
                writer.Write(message);
            }
        }

        protected byte[] ReadMessage()
        {
            using (var view = _file.CreateViewStream())
            using (var reader = new BinaryReader(view))
            {
                return reader.ReadBytes(reader.ReadInt32());
            }
        }

        public virtual void Dispose()
        {
            Disposed.Set();
            MessageWritten.Dispose();
            MessageRead.Dispose();
            _file.Dispose();
        }
    }

    public class MemoryMappedFileMessageSender : MemoryMappedFileMessageChannel
    {
        public MemoryMappedFileMessageSender(string name) : base(name)
        {
        }

        /// <summary>
        /// Waits until the receiver took the previous message, then writes this one.
        /// </summary>
        public void SendMessage(Action<Stream> writeMessage)
        {
            if (WaitHandle.WaitAny(new WaitHandle[] { MessageRead, Disposed }) != 0)
            {
                return;
            }

            using (var message = new MemoryStream())
            {
                writeMessage(message);
                WriteMessage(message.ToArray());
            }

            MessageWritten.Set();
        }
    }

    public class MemoryMappedFileMessageReceiver : MemoryMappedFileMessageChannel
    {
        public MemoryMappedFileMessageReceiver(string name) : base(name)
        {
        }

        /// <summary>
        /// True when the last wait ended because this end was disposed, not because a message came.
        /// </summary>
        public bool LastMessageWasCancelled { get; private set; }

        /// <summary>
        /// Waits for the next message and reads it; default(T) when this end is disposed while waiting.
        /// </summary>
        public T ReceiveMessage<T>(Func<Stream, T> readMessage)
        {
            LastMessageWasCancelled = WaitHandle.WaitAny(new WaitHandle[] { MessageWritten, Disposed }) != 0;
            if (LastMessageWasCancelled)
            {
                return default(T);
            }

            using (var message = new MemoryStream(ReadMessage()))
            {
                MessageRead.Set();
                return readMessage(message);
            }
        }
    }
}
