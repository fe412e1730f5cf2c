/*
 * Represents a value whose evaluation failed, carrying the error message and flags for a timeout,
 * for needing all threads to run and for a thrown exception. Its name and internal name display
 * like those of any value, while ToString yields the error text.
 */
using System;

namespace ProfilingServerShared
{
    public class InvalidDataValue : BlankDataValue
    {
        private readonly String _errorMessage;
        private readonly bool _hasTimedOut;
        private readonly bool _requiresAllThreadsToRun;
        private readonly string _name;
        private readonly bool _hasThrownException;
        private string _internalName;

        /// <summary>
        /// The three flags default to false, so a caller passing only a name, a message and an
        /// internal name gets a plain error.
        /// </summary>
        public InvalidDataValue(string name, String errorMessage, string internalName, bool hasTimedOut = false, bool requiresAllThreadsToRun = false, bool hasThrownException = false)
        {
            _errorMessage = errorMessage;
            _hasTimedOut = hasTimedOut;
            _requiresAllThreadsToRun = requiresAllThreadsToRun;
            _hasThrownException = hasThrownException;
            _name = name;
            _internalName = internalName;
        }

        public bool HasThrownException
        {
            get { return _hasThrownException; }
        }

        public override string DisplayName
        {
            get
            {
                return _name;
            }
        }

        public override string InternalName
        {
            get
            {
                return _internalName;
            }
        }

        public bool HasTimedOut
        {
            get
            {
                return _hasTimedOut;
            }
        }
        public bool RequiresAllThreadsToRun
        {
            get { return _requiresAllThreadsToRun; }
        }

        public override string ToString()
        {
            return _errorMessage;
        }

        public override IDataValue ChangeDisplayName(string newName)
        {
            // Builds a new instance rather than changing this one, copying the message, the
            // internal name and all three flags so that only the name differs.
            return new InvalidDataValue(newName, _errorMessage, _internalName, _hasTimedOut, _requiresAllThreadsToRun, _hasThrownException);

        }
    }
}
