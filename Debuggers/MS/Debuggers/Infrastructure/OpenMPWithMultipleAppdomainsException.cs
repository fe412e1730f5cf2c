/*
 * Defines an exception type with no members of its own, serializable through the base Exception
 * constructor.
 */
using System.Runtime.Serialization;

namespace MS.Debuggers.Infrastructure
{
    using System;
    using Microsoft.Win32.SafeHandles;

    [Serializable]
    class OpenMPWithMultipleAppdomainsException : Exception
    {
        // implementation for the .NET framework exception serialization
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Creates the exception with the base default message and no inner exception.
        /// </summary>
        public OpenMPWithMultipleAppdomainsException() { } 
    }


}
