/*
 * Registers the tracepoint IntelliSense controller for editable tracepoint views. It builds a
 * TracepointIntellisenseControllerStrategy from the debug controller and Visual Studio properties
 * and passes it to the base class, together with the tracepoint content type.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Services;
using DebuggerShared.UI.CodeEditor;

namespace DebuggerShared.Visualizer.TracePoints.Editor
{
    [Export(typeof(IIntellisenseControllerProvider))]
    [ContentType(TracepointEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Tracepoint Completion Controller")]
    [Order(Before = "Default Completion Controller")]
    public class TracepointIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
    {
        [ImportingConstructor]
        public TracepointIntellisenseControllerProvider(DebugController debugController, IVsProperties vsProperties)
            : base(new TracepointIntellisenseControllerStrategy(debugController, vsProperties), TracepointEditorCSharpType.Instance)
        {
        }
    }
}
