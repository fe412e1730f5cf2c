/*
 * Throws ApplicationException with a formatted message when a condition is false; the one-argument
 * form forwards to the formatted one.
 */
using System;
using JetBrains.Annotations;

namespace DebuggerShared.Misc {
    public static class Guard {
        [ContractAnnotation("verification: false => halt")]
        [StringFormatMethod("message")]
        public static void Assert(bool verification) {
            // An empty format ignores the extra argument, so the message is empty.
            Assert(verification, string.Empty, new object());
        }

        [ContractAnnotation("verification: false => halt")]
        [StringFormatMethod("message")]
        public static void Assert(bool verification, string message, params object[] messageParams) {
            if (!verification) {
                // The message is formatted only on failure, so a malformed format string goes
                // unnoticed until a check fails.
                throw new ApplicationException(string.Format(message, messageParams));
            }
        }
    }
}
