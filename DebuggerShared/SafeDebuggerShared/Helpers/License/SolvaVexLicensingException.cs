/*
 * Exception type that carries only a message, for licensing failures.
 */
using System;

namespace SafeDebuggerShared.Helpers.License
{
    internal class SolvaVexLicensingException : Exception
    {
        public SolvaVexLicensingException(string message) : base(message)
        {
        }
    }
}
