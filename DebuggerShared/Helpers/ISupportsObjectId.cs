/*
 * Object id operations: create, delete, query whether one exists or is possible, and read it as
 * text.
 */
using JetBrains.Annotations;

namespace DebuggerShared.Helpers
{
    public interface ISupportsObjectId
    {
        string MakeObjectId();

        void DeleteObjectId();

        bool HasObjectId();

        bool CanHaveObjectId();

        string GetObjectIdAsText();
    }
}
