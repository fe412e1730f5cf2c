/*
 * Singleton content type for debug-value editors, named DebugValueCSharp. The private constructor
 * keeps Instance unique, and the exported definition property registers the name on top of code.
 * That property returns null.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  public class DebugValueEditorCSharpType : EditorContentType
  {
    public static readonly EditorContentType Instance = new DebugValueEditorCSharpType();
    internal const string ContentTypeName = "DebugValueCSharp";

    DebugValueEditorCSharpType()
    {
    }

    public override string TypeName
    {
      get { return ContentTypeName; }
    }

    [Export]
    [Name("DebugValueCSharp")]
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
