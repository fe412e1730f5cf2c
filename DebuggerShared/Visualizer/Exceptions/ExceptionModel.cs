/*
 * Presents an exception value read from the debugger through ISolvaVexExceptionDetails.
 * TryCreateExceptionModel reads the StackTrace, InnerException and Message members and refuses to
 * build a model if the exception or any of those members is an InvalidDataValue. The constructor
 * then parses the stack trace into StackTraceElements and computes the short name, full name and
 * message once. The inner exception is not stored as a model: each read of InnerException builds a
 * new one through the same factory, so a chain of inner exceptions is walked one level per access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.Exceptions;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Exceptions
{
    public class ExceptionModel : ISolvaVexExceptionDetails
    {
        private readonly IDataValue _dataValue;
        private readonly IDataValue _innerException;
        private readonly List<StackTraceElement> _stackTraceElements;
        private readonly IDataValue _messageValue;

        public static bool TryCreateExceptionModel(IDataValue dataValue, out ExceptionModel model,
            out string errorMessage)
        {
            var stackTrace = dataValue.GetMemberForComparison("StackTrace");
            var innerException = dataValue.GetMemberForComparison("InnerException");
            var message = dataValue.GetMemberForComparison("Message");

            // The first invalid value found, in this order, has its text appended to the error
            // message.
            var errorValue = new[] {dataValue, stackTrace, innerException, message}
            .FirstOrDefault(v => v is InvalidDataValue);

            if (errorValue != null)
            {
                model = null;
                errorMessage = "Unable to display exception details: \n" + errorValue;
                return false;
            }

            model = new ExceptionModel(dataValue, stackTrace, innerException, message);
            errorMessage = null;

            return true;
        }

        public IDataValue ExceptionValue
        {
            get { return _dataValue; }
        }

        private ExceptionModel([NotNull] IDataValue dataValue, IDataValue stackTrace,
            IDataValue innerException, IDataValue message)
        {
            if (dataValue == null)
            {
                throw new ArgumentNullException("dataValue");
            }

            // The stored value is the renamed one, so ExceptionValue shows as "Current Exception".
            dataValue = dataValue.ChangeDisplayName("Current Exception");
            _dataValue = dataValue;
            _innerException = innerException;
            _messageValue = message;
            // ToList runs the lazy parser once here, so CallStack can be enumerated repeatedly
            // without parsing again.
            _stackTraceElements = ParseStackTrace(stackTrace).ToList();
            
            ExceptionShortName = GetExceptionShortName(dataValue);
            ExceptionFullName = GetExceptionFullName();
            ExceptionMessage = GetExceptionMessage();
        }

        /// <summary>
        /// Prefers the resolved type symbol; when none resolves it falls back to the type reference
        /// string, so "System.IO.IOException" becomes "IOException".
        /// </summary>
        public static string GetExceptionShortName(IDataValue dataValue)
        {
            var concreteType = dataValue.GetConcreteType();
            
            if (concreteType == null)
            {
                return AfterLastDot(dataValue.ConcreteTypeReference);
            }
            return concreteType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
        }

        private static string AfterLastDot(string fullName)
        {
            var lastDotIndex = fullName.LastIndexOf('.');
            // A name without a dot is returned unchanged.
            if (lastDotIndex != -1)
            {
                return fullName.Substring(lastDotIndex + 1);
            }
            return fullName;
        }

        private string GetExceptionFullName()
        {
            var concreteType = _dataValue.GetConcreteType();
            if (concreteType != null)
            {
                return concreteType.GetFullyQualifiedMetadataName();
            }

            return _dataValue.ConcreteTypeReference;
        }

        private string GetExceptionMessage()
        {
            // A null Message yields an empty string rather than failing on ToString.
            if (_messageValue.IsNull)
            {
                return string.Empty;
            }

            // ToString() gives the debugger's escaped text: Regex.Unescape turns its escape sequences
            // into characters, for example a backslash followed by n into a line break.
            return Regex.Unescape(_messageValue.ToString());
        }

        private IEnumerable<StackTraceElement> ParseStackTrace(IDataValue stackFrame)
        {
            if (stackFrame.IsNull)
            {
                return Enumerable.Empty<StackTraceElement>();
            }

            return StackTraceParser.Parse(Normalize(stackFrame.ToString()));
        }

        /// <summary>
        /// Collapses each doubled backslash, so "C:\\src\\A.cs" becomes "C:\src\A.cs"; the parser's
        /// path pattern needs a single backslash after the drive letter and would not match the
        /// doubled form.
        /// </summary>
        private string Normalize(string text)
        {
            // ToString() gives us an escaped string.
            return text.Replace("\\\\", "\\");
        }

        #region ISolvaVexExceptionDetails implementation

        public ISolvaVexExceptionDetails InnerException
        {
            get
            {
                // Returns null both when there is no inner exception and when building its model
                // fails, since the error message is discarded.
                if (_innerException.IsNull)
                {
                    return null;
                }

                ExceptionModel exceptionModel;
                string errorMessage;
                TryCreateExceptionModel(_innerException, out exceptionModel, out errorMessage);
                
                return exceptionModel;
            }
        }

        public IEnumerable<StackTraceElement> CallStack
        {
            get { return _stackTraceElements; }
        }

        public string ExceptionFullName { get; }

        public string ExceptionMessage { get; }

        public string ExceptionShortName { get; set; }

        #endregion
    }
}
