/*
 * Moves the debugger's next-statement pointer past a given syntax node by putting the editor caret
 * on the statement that follows it and running Visual Studio's Set Next Statement command.
 */
using EnvDTE;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using Microsoft.CodeAnalysis;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Hud
{
    public static class ExceptionHudUtils
    {
        public static void SkipLine(SyntaxNode node)
        {
            var dte2 = VisualStudioServices.Dte;

            TextSelection selection = ((EnvDTE.TextDocument)dte2.ActiveDocument.Object("")).Selection;

            DebuggerPosition nextStatementlocation = (DebuggerPosition)BranchingPrecognitionAnalyzer.FindNextStatementAfter(node).GetLocation().GetLineSpan().StartLinePosition;
            selection.MoveTo(nextStatementlocation.Line, nextStatementlocation.Column, false);
            // Set Next Statement acts on the caret position, so the MoveTo above has to come
            // first.
            dte2.ExecuteCommand("Debug.SetNextStatement", string.Empty);
        }
    }
}
