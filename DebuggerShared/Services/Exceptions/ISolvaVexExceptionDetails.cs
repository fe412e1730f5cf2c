/*
 * Describes an exception by its names, message, evaluated value and call stack. InnerException
 * returns the same shape, so walking it follows the nested exceptions.
 */
using System.Collections.Generic;
using DebuggerShared.Visualizer.Exceptions;
using ProfilingServerShared;

namespace DebuggerShared.Services.Exceptions
{
    public interface ISolvaVexExceptionDetails
    {
        string ExceptionShortName { get; }
        string ExceptionFullName { get; }
        string ExceptionMessage { get; }
        ISolvaVexExceptionDetails InnerException { get; }

        IDataValue ExceptionValue { get; }

        IEnumerable<StackTraceElement> CallStack { get; }
    }
}
