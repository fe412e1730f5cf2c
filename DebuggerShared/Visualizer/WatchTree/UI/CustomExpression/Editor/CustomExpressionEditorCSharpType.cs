/*
 * Singleton editor content type for custom expressions, whose private constructor leaves Instance
 * as the only object. TypeName returns CustomExpressionCSharp, and the attributes on the
 * definition property register that name with the editor, based on code. The property itself
 * returns null.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  public class CustomExpressionEditorCSharpType : EditorContentType
  {
    public static readonly EditorContentType Instance = new CustomExpressionEditorCSharpType();
    internal const string ContentTypeName = "CustomExpressionCSharp";

    CustomExpressionEditorCSharpType()
    {
    }

    public override string TypeName
    {
      get { return ContentTypeName; }
    }

    [Export]
    [Name("CustomExpressionCSharp")]
    [BaseDefinition("code")]
    protected override ContentTypeDefinition ExportContentTypeDefinition
    {
      get
      {
        return null;
      }
    }
  }
}
