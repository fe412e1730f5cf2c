/*
 * Shape of one debugged value: its name, editable value text, type, error and timeout state, child
 * members and glyph, plus object id and visualizer support inherited from the two base interfaces.
 */
using System.Windows.Controls;
using DebuggerShared.Helpers;
using JetBrains.Annotations;

namespace DebuggerShared
{
    public interface IVsDebugPropertyAbstraction : ISupportsObjectId, ISupportsVisualizers
    {
        string DisplayName { get; }

        string Value { get; set; }

        string Type { get; }

        bool HasError { get; }

        bool HasTimedOut { get; }

        bool RequiresAllThreadsToRun { get; }

        /// <summary>
        /// Annotated CanBeNull, so callers must handle a null address.
        /// </summary>
        [CanBeNull]
        string GetMemoryAddress();

        bool HasDataMembers { get; }

        /// <summary>
        /// getEvenIfNotExpandable defaults to false when omitted.
        /// </summary>
        IExpressionsCollection GetDataMembersCollection(bool getEvenIfNotExpandable = false);

        bool HasLazyLoadMembers { get; set; }

        bool RepresentsStaticType { get; }

        bool RepresentsThrowingException { get; }

        Image GetGlyph();

        string InternalName { get; }

        string GetRawString();
    }
}
