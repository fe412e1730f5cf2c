/*
 * The exceptions the wrapped operators throw, with the messages LINQ to Objects gives for the same
 * failures.
 */
using System;

namespace GALTEZA
{
    /// <summary>
    /// Each method returns the exception instead of throwing it, so call sites read "throw
    /// Error.NoMatch();" and the compiler still sees that branch end.
    /// </summary>
    internal static class Error
    {
        internal static Exception ArgumentNull(string paramName)
        {
            return new ArgumentNullException(paramName);
        }

        internal static Exception ArgumentOutOfRange(string paramName)
        {
            return new ArgumentOutOfRangeException(paramName);
        }

        internal static Exception MoreThanOneElement()
        {
            return new InvalidOperationException("Sequence contains more than one element");
        }

        /// <summary>
        /// The "matching" messages go with predicate overloads, so the wording tells the user
        /// whether a filter was applied when too many or no items were found.
        /// </summary>
        internal static Exception MoreThanOneMatch()
        {
            return new InvalidOperationException("Sequence contains more than one matching element");
        }

        internal static Exception NoElements()
        {
            return new InvalidOperationException("Sequence contains no elements");
        }

        internal static Exception NoMatch()
        {
            return new InvalidOperationException("Sequence contains no matching element");
        }

        internal static Exception NotSupported()
        {
            return new NotSupportedException();
        }
    }
}
