/*
 * Presents a captured exception under a replaceable stack trace, while most members pass through
 * to the wrapped exception. The wrapped exception's inner exception is handed to the base
 * constructor, so InnerException matches it. GetType hides rather than overrides Object.GetType,
 * so the wrapped type is reported only where the static type is ExceptionWrapper, as in ToString.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace GALTEZA.Debugger.Probe
{
    public class ExceptionWrapper : Exception
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Exception _exception;

        public ExceptionWrapper(Exception exception, string stackTraceReplacement = null) : base("", exception.InnerException)
        {
            _exception = exception;
            // With no replacement, the wrapped exception's own trace is kept.
            StackTrace = stackTraceReplacement ?? exception.StackTrace;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string DisplayFullName => _exception.GetType().FullName;

        public override string StackTrace { get; }

        public override string Message => _exception.Message;

        public override string HelpLink => _exception.HelpLink;

        public override IDictionary Data => _exception.Data;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override string Source => _exception.Source;

        public  Type GetType()
        {
            return _exception.GetType();
        }

        public override Exception GetBaseException()
        {
            return _exception.GetBaseException();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            _exception.GetObjectData(info, context);
        }

        public override string ToString()
        {
            // Unlike Exception.ToString, this text has no stack trace. The inner exception's own
            // ToString is appended after an arrow.
            var message = GetType() + ": " + _exception.Message;

            if (_exception.InnerException != null)
                message += " ---> " + _exception.InnerException.ToString();

            return message;
        }

        public override bool Equals(object obj)
        {
            return _exception.Equals(obj);
        }

        public override int GetHashCode()
        {
            return _exception.GetHashCode();
        }
    }
}
