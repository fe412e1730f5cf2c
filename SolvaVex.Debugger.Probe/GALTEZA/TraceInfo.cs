/*
 * Records the outcome of one indexed operation: any exception's type, full name and message, an
 * item count, and, only if requested at construction, a list of original values.
 */
using System.Collections.Generic;

namespace GALTEZA
{
    public class TraceInfo
    {
        public TraceInfo(int operationIndex, bool traceOriginalItem = false)
        {
            OperationIndex = operationIndex;

            // Without this flag OriginalValues stays null, so callers must check it before adding
            // to it.
            if (traceOriginalItem)
            {
                OriginalValues = new List<object>();
            }
        }

        public int OperationIndex { get; private set; }

        public bool HasException { get; set; }

        public string ExceptionType { get; set; }

        public string ExceptionFullName { get; set; }

        public string ExceptionMessage { get; set; }

        public int NumberOfItems { get; set; }

        public List<object> OriginalValues { get; set; }
    }
}
