/*
 * Exports an IntelliSense controller provider for editable BreakpointCSharp views, ordered ahead
 * of "Default Completion Controller". It passes a BreakpointIntellisenseControllerStrategy, built
 * from the debug controller and Visual Studio properties, together with the content type, to
 * EditorIntellisenseControllerProviderBase.
 */
using System.ComponentModel.Composition;
using DebuggerShared.UI.CodeEditor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints.Editor
{

    [Export(typeof(IIntellisenseControllerProvider)), ContentType(BreakpointEditorCSharpType.ContentTypeName),
    TextViewRole(PredefinedTextViewRoles.Editable), Name("Breakpoint Completion Controller"),
     Order(Before = "Default Completion Controller")]
    public class BreakpointIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
    {
        [ImportingConstructor]
        public BreakpointIntellisenseControllerProvider(DebugController debugController, IVsProperties vsProperties)
            : base(new BreakpointIntellisenseControllerStrategy(debugController, vsProperties),
                   BreakpointEditorCSharpType.Instance
            ) { }
    }
}
