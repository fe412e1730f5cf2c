/*
 * Checks that ExceptionViewModel shows an exception's message exactly as ISolvaVexExceptionDetails
 * gives it, with a path's backslashes unchanged. The view model is made through its non-public
 * constructor, with a minimal details class and null for its other three arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Exceptions.ViewModels;
using DebuggerShared.Visualizer.Exceptions;
using ProfilingServerShared;
using Xunit;

namespace Tests.Commands
{
    public class ExceptionTrailTests
    {
        /// <summary>
        /// Visual Studio 2017 and later hand over the message itself, not the debugger's escaped text, so a path's
        /// backslashes are shown as they are.
        /// </summary>
        [Fact]
        public void A_message_from_the_exception_details_is_shown_as_it_is()
        {
            const string message = @"Could not find file 'C:\Users\me\new.txt'.";
            // BindingFlags.NonPublic lets Activator reach the non-public constructor; with the
            // other three arguments null, the message can come only from the details.
            var viewModel = (ExceptionViewModel)Activator.CreateInstance(typeof(ExceptionViewModel),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new Details(message), null, null, null }, null);

            Assert.Equal(message, viewModel.Message);
        }

        /// <summary>
        /// Only the message comes from the test; there is no inner exception and no value, and the
        /// call stack is empty.
        /// </summary>
        private class Details : ISolvaVexExceptionDetails
        {
            public Details(string message) { ExceptionMessage = message; }
            public string ExceptionShortName => "FileNotFoundException";
            public string ExceptionFullName => "System.IO.FileNotFoundException";
            public string ExceptionMessage { get; }
            public ISolvaVexExceptionDetails InnerException => null;
            public IDataValue ExceptionValue => null;
            public IEnumerable<StackTraceElement> CallStack => Enumerable.Empty<StackTraceElement>();
        }
    }
}
