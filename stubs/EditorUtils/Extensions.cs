// A stand-in for EditorUtils, which NuGet doesn't serve here: the snapshot helpers the HUD calls.
using Microsoft.VisualStudio.Text;

namespace EditorUtils
{
    public static class Extensions
    {
        public static SnapshotPoint GetStartPoint(this ITextSnapshot snapshot)
        {
            return new SnapshotPoint(snapshot, 0);
        }

        public static SnapshotPoint GetEndPoint(this ITextSnapshot snapshot)
        {
            return new SnapshotPoint(snapshot, snapshot.Length);
        }

        public static ITextSnapshotLine GetStartLine(this SnapshotSpan span)
        {
            return span.Start.GetContainingLine();
        }
    }
}
