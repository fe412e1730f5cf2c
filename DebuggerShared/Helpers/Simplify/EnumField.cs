using System;
using System.Collections.Generic;

namespace DebuggerShared.Helpers.Simplify
{
    /// <summary>
    /// A constant of an enum with its value widened to ulong. Lists of them are kept sorted by
    /// Comparer: largest value first (ties by name), so flag matching takes the widest flags first.
    /// </summary>
    internal struct EnumField
    {
        public static readonly IComparer<EnumField> Comparer = new EnumFieldComparer();

        public readonly string Name;
        public readonly ulong Value;
        public readonly object IdentityOpt;

        public EnumField(string name, ulong value, object identityOpt)
        {
            Name = name;
            Value = value;
            IdentityOpt = identityOpt;
        }

        public bool IsDefault => Name == null;

        /// <summary>
        /// Binary search of a list sorted by Comparer; default(EnumField) when no field has the value.
        /// </summary>
        public static EnumField FindValue(List<EnumField> sortedFields, ulong value)
        {
            int start = 0;
            int end = sortedFields.Count;
            while (start < end)
            {
                int mid = start + (end - start) / 2;
                if (sortedFields[mid].Value == value)
                {
                    while (mid > start && sortedFields[mid - 1].Value == value)
                    {
                        mid--;
                    }
                    return sortedFields[mid];
                }
                if (sortedFields[mid].Value > value)
                {
                    start = mid + 1;
                }
                else
                {
                    end = mid;
                }
            }
            return default(EnumField);
        }

        private sealed class EnumFieldComparer : IComparer<EnumField>
        {
            public int Compare(EnumField field1, EnumField field2)
            {
                int diff = field2.Value.CompareTo(field1.Value);
                return diff != 0 ? diff : string.CompareOrdinal(field1.Name, field2.Name);
            }
        }
    }
}
