/*
 * An exception type that carries a separate, settable UserMessage next to the base message; both
 * constructors only forward to Exception.
 */
using System;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    internal class FluentInjectionException : Exception
    {
        public FluentInjectionException(string message)
            : base(message)
        {
        }

        public FluentInjectionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public string UserMessage { get; set; }
    }
}
