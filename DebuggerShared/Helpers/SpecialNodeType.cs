/*
 * Kinds of special node; NotSpecial, the first and default value, marks an ordinary one.
 */
namespace DebuggerShared.Helpers
{
    public enum SpecialNodeType
    {
        NotSpecial,
        Base,
        Derived,
        NonPublicMembers,
        StaticMembers,
        RawView,
        ResultsView,
        DynamicView,
        NonPublicCollectionMembers
    }
}
