/*
 * Singleton content type for quick-watch value editors: Instance is the only object, since the
 * constructor is private. TypeName returns QuickWatchValueCSharp, and the export attributes
 * register that name, derived from code, while the property returns null.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  public class QuickWatchValueEditorCSharpType : EditorContentType
  {
    public static readonly EditorContentType Instance = new QuickWatchValueEditorCSharpType();
    internal const string ContentTypeName = "QuickWatchValueCSharp";

    QuickWatchValueEditorCSharpType()
    {
    }

    public override string TypeName
    {
      get { return ContentTypeName; }
    }

    [Export]
    [Name("QuickWatchValueCSharp")]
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
