using System;
using System.Diagnostics;

namespace Ilrun
{
    /// <summary>
    /// Base of every exception the interpreter raises on its own behalf (as opposed to
    /// exceptions thrown by the interpreted program, which are InterpreterException).
    /// </summary>
    public abstract class BaseInterpreterException : Exception
    {
        protected BaseInterpreterException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        [DebuggerStepThrough]
        protected BaseInterpreterException()
        {
        }

        [DebuggerStepThrough]
        protected BaseInterpreterException(string message)
            : base(message)
        {
        }

        [DebuggerStepThrough]
        protected BaseInterpreterException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The interpreter cannot go on (an illegal operation, an unsupported instruction...).
    /// </summary>
    internal class InterpreterExecutionException : BaseInterpreterException
    {
        [DebuggerStepThrough]
        internal InterpreterExecutionException()
        {
        }

        [DebuggerStepThrough]
        internal InterpreterExecutionException(string message)
            : base(message)
        {
        }

        [DebuggerStepThrough]
        internal InterpreterExecutionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InterpreterExecutionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The host's stack trace where the interpreter first saw the exception (before any rethrow).
        /// </summary>
        internal string OriginalStackTrace { get; set; }

        /// <summary>
        /// The interpreter's frames (innermost first) when the exception left the interpreted code.
        /// </summary>
        internal IVirtualStackFrame[] VirtualCallStack { get; set; } = new IVirtualStackFrame[0];

        /// <summary>
        /// Keeps the stack trace the exception has so far when it is thrown again.
        /// </summary>
        internal void PreserveStackTrace()
        {
            System.Reflection.MethodInfo preserve = typeof(Exception).GetMethod("InternalPreserveStackTrace",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (preserve != null)
            {
                preserve.Invoke(this, null);
            }
        }
    }

    /// <summary>
    /// An internal invariant of the interpreter does not hold.
    /// </summary>
    internal class AssertedInterpreterExecutionException : InterpreterExecutionException
    {
        [DebuggerStepThrough]
        internal AssertedInterpreterExecutionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The interpreted code asks for an operation the interpreter does not support.
    /// </summary>
    internal class UnsupportedInterpreterOperationException : InterpreterExecutionException
    {
        [DebuggerStepThrough]
        internal UnsupportedInterpreterOperationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The evaluation ran out of time or instructions.
    /// </summary>
    internal class VilTimeoutException : InterpreterExecutionException
    {
        [DebuggerStepThrough]
        internal VilTimeoutException()
            : base("The evaluation timed out")
        {
        }
    }

    /// <summary>
    /// An exception thrown by the interpreted program; ExceptionSlot is the thrown object.
    /// </summary>
    internal class InterpreterException : BaseInterpreterException
    {
        private readonly Slot m_exceptionSlot;

        [DebuggerStepThrough]
        internal InterpreterException(Slot exceptionSlot)
            : base("The interpreted code threw an exception: " + exceptionSlot)
        {
            m_exceptionSlot = exceptionSlot;
        }

        internal Slot ExceptionSlot
        {
            get { return m_exceptionSlot; }
        }
    }

    internal static class Assert
    {
        [DebuggerStepThrough]
        internal static void Verify(bool condition, string message)
        {
            if (!condition)
            {
                throw new AssertedInterpreterExecutionException(message);
            }
        }
    }
}

namespace Ilrun
{
    /// <summary>
    /// An assembly's metadata could not be read.
    /// </summary>
    internal class InvalidMetadataException : InterpreterExecutionException
    {
        internal InvalidMetadataException(Microsoft.VisualStudio.Debugger.Metadata.Assembly assembly, string message)
            : base(message)
        {
            Assembly = assembly;
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Assembly Assembly { get; private set; }
    }
}
