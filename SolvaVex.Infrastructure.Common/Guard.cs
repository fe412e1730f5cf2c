/*
 * Assertion helpers that halt on a false condition by throwing ApplicationException, breaking into
 * an attached debugger first. Also provides a rethrow helper and an info-logging pass-through.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.Infrastructure.Common
{
    public static class Guard
    {

        [ContractAnnotation("verification: false => halt")]
        [StringFormatMethod("message")]
        public static void Assert(bool verification)
        {
            // Formats an empty message, so the thrown exception has empty text. The placeholder
            // argument is never used.
            Assert(verification, string.Empty, new object());
        }

        [ContractAnnotation("verification: false => halt")]
        [StringFormatMethod("message")]
        public static void Assert(bool verification, string message, params object[] messageParams)
        {
            if (!verification)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                // If the placeholders in message don't match messageParams, string.Format throws a
                // FormatException instead.
                throw new ApplicationException(string.Format(message, messageParams));
            }
        }

        public static void ShouldNotGetHere(Exception ex)
        {
            // Using throw ex resets the exception's stack trace to this point.
            throw ex;
        }

        public static void Info(string message)
        {
            Logger.SolvaVex.Info(message);
        }
    }
}
