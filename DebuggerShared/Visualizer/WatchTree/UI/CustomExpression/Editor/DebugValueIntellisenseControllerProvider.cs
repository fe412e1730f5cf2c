/*
 * Exports the IntelliSense controller provider for editable debug-value views, placed before the
 * default completion controller. A DefaultEditorIntellisenseControllerStrategy built from the
 * imported Visual Studio properties goes to the base provider. The base provider pairs it with the
 * debug-value content type instance.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.WatchTree.UI.CustomExpression.Editor
{
  [Export(typeof(IIntellisenseControllerProvider))]
    [ContentType(DebugValueEditorCSharpType.ContentTypeName)]
    [Microsoft.VisualStudio.Text.Editor.TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
    [Name("Debug Value Completion Controller")]
    [Order(Before = "Default Completion Controller")]
    public class DebugValueIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
    {
        [ImportingConstructor]
        public DebugValueIntellisenseControllerProvider(IVsProperties vsProperties) 
            : base(new DefaultEditorIntellisenseControllerStrategy(vsProperties), DebugValueEditorCSharpType.Instance)
        {
        }
    }
}
