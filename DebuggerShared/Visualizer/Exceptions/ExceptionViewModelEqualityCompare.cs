/*
 * Compares exception view models by the exception's full name, message and call stack. Frames are
 * compared with a frame comparer that treats two frames as equal when their string forms match.
 * The hash combines the same three parts with a multiply-by-397 and XOR scheme, so values that
 * compare equal on these fields get the same hash.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.Exceptions.ViewModels;

namespace DebuggerShared.Visualizer.Exceptions
{
    public class ExceptionViewModelEqualityCompare : IEqualityComparer<ExceptionViewModel>
    {
        public bool Equals(ExceptionViewModel first, ExceptionViewModel second)
        {
            // A null on either side gives false, so even two nulls are unequal.
            if (first == null || second == null)
                return false;
            if (ReferenceEquals(first, second))
                return true;

            var stackTraceElementEqualityComparer = new StackTraceElementEqualityComparer();
            var fullNameEqual = first.ExceptionModel.ExceptionFullName == second.ExceptionModel.ExceptionFullName;
            var messageEqual = first.ExceptionModel.ExceptionMessage == second.ExceptionModel.ExceptionMessage;
            // SequenceEqual needs the same number of frames in the same order, each pair matching
            // by its string form.
            var callStackEqual = first.ExceptionModel.CallStack.SequenceEqual(second.ExceptionModel.CallStack, stackTraceElementEqualityComparer);

            return fullNameEqual && messageEqual && callStackEqual;
        }

        public int GetHashCode(ExceptionViewModel obj)
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                var stackTraceElementEqualityComparer = new StackTraceElementEqualityComparer();
                var hashCode = obj.ExceptionModel.ExceptionFullName != null ? obj.ExceptionModel.ExceptionFullName.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (obj.ExceptionModel.ExceptionMessage != null ? obj.ExceptionModel.ExceptionMessage.GetHashCode() : 0);
                // Frames are folded into one value in order, so the same frames in another order
                // give a different hash. A null call stack adds zero.
                hashCode = (hashCode * 397) ^ (obj.ExceptionModel.CallStack != null
                    ? obj.ExceptionModel.CallStack.Aggregate(0, (current, element) => unchecked((current * 397) ^ stackTraceElementEqualityComparer.GetHashCode(element)))
                    : 0);
                return hashCode;
            }
        }
    }

    public class StackTraceElementEqualityComparer : IEqualityComparer<StackTraceElement>
    {

        public bool Equals(StackTraceElement firstElement, StackTraceElement secondElement)
        {
            // Two frames are equal when their ToString output is identical.
            return firstElement.ToString() == secondElement.ToString();
        }

        public int GetHashCode(StackTraceElement obj)
        {
            unchecked
            {
                // The signature, source file and line number are mixed in that order. A missing
                // file or line adds zero.
                var hashCode = obj.MethodSignature.GetHashCode();
                hashCode = (hashCode * 397) ^ (obj.SourceFile != null ? obj.SourceFile.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (obj.LineNumber.HasValue ? obj.LineNumber.GetHashCode() : 0);
                return hashCode;
            }

        }
    }
}
