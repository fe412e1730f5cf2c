/*
 * Holds one quick-attach choice: a process name, a pinned flag and a one-based number, mapped to a
 * menu command whose keyboard shortcut is read lazily from the IDE's command table. Equality and
 * hashing use the name, the pin state and the number. IsAlive and the shortcut take no part in
 * them.
 */
using System;
using DebuggerShared.Package;
using DebuggerShared.Services;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public class AttachOptionData : ObservableObject, IEquatable<AttachOptionData>
    {
        /// <summary>
        /// Gets the name of the process.
        /// Keep it simple, this property is named exactly like the binding property of the control and must be public. 
        /// </summary>
        /// <value>The name of the process.</value>
        public string ProcessName { get; private set; }

        public uint MenuCommandId { get; private set; }

        private string _keyboardBinding;

        public string KeyboardBinding
        {
            [UsedImplicitly]
            get { return _keyboardBinding ?? (_keyboardBinding = GetKeyboardBindings()); }
            private set { _keyboardBinding = value; }
        }

        private bool _isAlive;

        public bool IsAlive
        {
            get
            {
                return _isAlive;
            }
            set
            {
                Set(ref _isAlive, value, "IsAlive");
            }
        }

        private bool _isPined;
        public bool IsPined
        {
            get
            {
                return _isPined;
            }
            set
            {
                Set(ref _isPined, value, "IsPined");
            }
        }

        public bool Equals(AttachOptionData other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The name compares ordinally and case-sensitively. IsAlive is ignored, so the same
            // process counts as equal whether it is alive or not.
            return string.Equals(ProcessName, other.ProcessName) && IsPined.Equals(other.IsPined) && ProcessNumber == other.ProcessNumber;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match keeps a subclass instance from being equal to a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((AttachOptionData)obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing, and the multiplier 397 spreads each field before
            // the next one is mixed in by XOR.
            unchecked
            {
                var hashCode = ProcessName != null ? ProcessName.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ IsPined.GetHashCode();
                hashCode = (hashCode * 397) ^ ProcessNumber;
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Doubled braces print literal ones, e.g. {app, IsPined: True, Number: 2}.
            return string.Format("{{{0}, IsPined: {1}, Number: {2}}}", ProcessName, IsPined, ProcessNumber);
        }

        public int ProcessNumber { get; private set; }

        public AttachOptionData([NotNull] string processName, bool pinState, int processNumber)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                throw new ArgumentNullException("processName");
            }
            ProcessName = processName;
            ProcessName = processName;
            // Enum.GetValues lists the values sorted by magnitude. The zero-based processNumber
            // picks one of them, and an index past the end throws IndexOutOfRangeException.
            var processes = Enum.GetValues(typeof(QuickAttachCommandsEnum));
            MenuCommandId = (uint)(QuickAttachCommandsEnum)processes.GetValue(processNumber);
            IsPined = pinState;
            // The shown number is one-based: index 0 gives ProcessNumber 1.
            ProcessNumber = processNumber + 1;
        }

        private string GetKeyboardBindings()
        {
            // The command is found by its group GUID and MenuCommandId. Bindings comes back as an
            // object array of strings.
            var bindings = (object[])VisualStudioServices.Dte.Commands.Item("{7a8cda08-5ee9-40d8-adf9-9e2cee6b1bb9}", (int)MenuCommandId).Bindings;
            // Only the first shortcut is used, with its global scope prefix stripped, so
            // "Global::Ctrl+1" becomes "Ctrl+1".
            return bindings.Length != 0 ? ((string)bindings[0]).Replace("Global::", "") : null;
        }
    }
}
