/*
 * Exports the IntelliSense controller provider for editable quick-watch value views, ordered ahead
 * of the default completion controller. The base provider receives a
 * DefaultEditorIntellisenseControllerStrategy built from the imported Visual Studio properties. It
 * also receives the quick-watch value content type instance that matches the ContentType
 * attribute.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  [Export(typeof(IIntellisenseControllerProvider))]
    [ContentType(QuickWatchValueEditorCSharpType.ContentTypeName)]
    [Microsoft.VisualStudio.Text.Editor.TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
    [Name("Quick Watch Value Completion Controller")]
    [Order(Before = "Default Completion Controller")]
    public class QuickWatchValueIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
    {
        [ImportingConstructor]
        public QuickWatchValueIntellisenseControllerProvider(IVsProperties vsProperties) 
            : base(new DefaultEditorIntellisenseControllerStrategy(vsProperties), QuickWatchValueEditorCSharpType.Instance)
        {
        }
    }
}
