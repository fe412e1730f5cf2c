/*
 * Maps a debugger member name to a SpecialNodeType. Bracketed names that don't start with a digit
 * are classed as Derived first. Any other name is looked up in a fixed table of literal and
 * localized labels, and unknown names fall back to NotSpecial.
 */
using System.Collections.Generic;
using DebuggerShared.Helpers;
using DebuggerShared.Services;

namespace DebuggerShared
{
    public static class DebugNodeClassifier
    {
        /// <summary>
        /// Keys use the default string comparer, so a name must match a label exactly, including
        /// case, to be recognized.
        /// </summary>
        private static readonly Dictionary<string, SpecialNodeType> _specialNodes = new Dictionary<string, SpecialNodeType>
        {
            {"base", SpecialNodeType.Base},
            {"Non-public members" , SpecialNodeType.NonPublicMembers},
            {VisualStudioLocalizedStrings.NonPublicMembers , SpecialNodeType.NonPublicMembers},
            {VisualStudioLocalizedStrings.StaticMembers , SpecialNodeType.StaticMembers},
            {VisualStudioLocalizedStrings.RawView , SpecialNodeType.RawView},
            {VisualStudioLocalizedStrings.ResultsView , SpecialNodeType.ResultsView},
            {VisualStudioLocalizedStrings.DynamicView , SpecialNodeType.DynamicView}
        };

        public static SpecialNodeType GetSpecialMemberType(string memberName)
        {
            // The bracket check runs before the table lookup, so "[MyType]" returns Derived
            // without consulting the table.
            if (IsConcreteTypeNodeName(memberName))
            {
                return SpecialNodeType.Derived;
            }
            SpecialNodeType result;
            return _specialNodes.TryGetValue(memberName, out result)
                       ? result
                       : SpecialNodeType.NotSpecial;
        }

        private static bool IsConcreteTypeNodeName(string dataMemberName)
        {
            var length = dataMemberName.Length;
            // Requiring at least three characters makes indexes 1 and length-1 valid; "[0]" fails
            // the digit test, so indexer-style names are not treated as Derived.
            return length >= 3
                && dataMemberName[0] == '[' // first character is a [
                && !char.IsDigit(dataMemberName[1]) // second character is not a digit
                && dataMemberName[length - 1] == ']'; // last char is ]
        }
    }
}
