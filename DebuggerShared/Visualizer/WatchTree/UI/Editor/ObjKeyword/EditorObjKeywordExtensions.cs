/*
 * Maps positions in editor text to the same positions after each "[obj]" placeholder is replaced
 * by a cast expression such as "((Foo)x)". The substitution is built first, and its length then
 * sets how far an index shifts for each placeholder that comes before it.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Visualizer.WatchTree.UI.Editor.ObjKeyword
{
    public static class EditorObjKeywordExtensions
    {
        private const string CastedVariableExpressionPrefix = "((";
        private const string CastedVariableExpressionSuffix = ")x)";

        public static string BuildObjKeywordSubstitution(this ICompletionSession session, string typeString)
        {
            return CastedVariableExpressionPrefix + typeString + CastedVariableExpressionSuffix;
        }

        public static int GetIndexInStringAfterObjKeywordSubstitution(this ICompletionSession session, int originalIndex, string substitution)
        {
            int count = CountTheCustomExpressionAppearances(session, originalIndex);

            // Each placeholder before the index adds the length difference. For example,
            // "((Foo)x)" has 8 characters and "[obj]" has 5, so index 12 with one earlier
            // placeholder maps to 15.
            return originalIndex + count*(substitution.Length - "[obj]".Length);
        }

        private static int CountTheCustomExpressionAppearances(ICompletionSession session, int upToIndex)
        {
            int count = 0;
            int index = 0;
            string text = session.TextView.TextBuffer.CurrentSnapshot.GetText();

            // Only placeholders lying wholly inside [0, upToIndex) are counted, so upToIndex must
            // not exceed the text length. Advancing by the placeholder length skips past each
            // match.
            while ((index = text.IndexOf("[obj]", index, upToIndex - index)) >= 0)
            {
                count++;
                index += "[obj]".Length;
            }

            return count;
        }
    }
}
