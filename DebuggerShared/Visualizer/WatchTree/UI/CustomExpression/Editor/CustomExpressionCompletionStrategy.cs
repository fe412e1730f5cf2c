/*
 * Completion strategy for the custom-expression editor, whose text may contain the placeholder
 * [obj]. Before the base strategy completes, each placeholder in the buffer text is replaced by a
 * substitution built from the parent node's value type. The caret position is remapped with the
 * same substitution, so the text and the position agree.
 */
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI.Editor;
using DebuggerShared.Visualizer.WatchTree.UI.Editor.ObjKeyword;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  public class CustomExpressionCompletionStrategy : DefaultEditorCompletionStrategy
    {
    public CustomExpressionCompletionStrategy(DebugController debugController,
        IEditorIntellisenseHintsService intellisenseHintsService,
        IGlyphProvider glyphService)
        : base(
            CustomExpressionEditorCSharpType.Instance,
            intellisenseHintsService,
            glyphService,
            debugController)
    {
    }

    /// <summary>
    /// Reads the ExpressionTreeNode stored on the view under NodeKey and takes the one value its
    /// parent shows. Single throws unless exactly one value is shown. A value with no concrete type
    /// is treated as object.
    /// </summary>
    static string BuildSubstitution(ICompletionSession session)
    {
      var concreteType = session.TextView.GetDependency<ExpressionTreeNode>(QuickWatchEditorConsts.NodeKey)
                                .Parent.GetValuesShownInNode()
                                .Single()
                                .GetConcreteType() ?? RoslynConsts.ObjectSymbol;

      var typeName = concreteType.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat);
      return session.BuildObjKeywordSubstitution(typeName);
    }

    protected override string GetTargetString(ICompletionSession session, int
                                                                                           sessionTriggerPosition)
    {
      // All [obj] occurrences in the whole buffer are replaced, not only the one near the caret.
      var objStr = BuildSubstitution( session);
      return
        session.TextView.TextBuffer.CurrentSnapshot.GetText()
          .Replace("[obj]", objStr);
    }

    protected override int GetTargetStringPosition(ICompletionSession session, int sessionTriggerPosition)
    {
      var objStr = BuildSubstitution(session);
      // The position just before the trigger is shifted by the substitution's length change, so it
      // indexes the text returned by GetTargetString.
      return session.GetIndexInStringAfterObjKeywordSubstitution(sessionTriggerPosition-1, objStr);
    }
  }
}
