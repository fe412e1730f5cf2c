using System.Linq;
using DebuggerShared.Services;
using EnvDTE;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;

/// <summary>
/// Opens a source location in the Visual Studio editor.
/// </summary>
public static class VisualStudioNavigation
{
    /// <summary>
    /// Goes to where the symbol is declared in source; a symbol only found in metadata is left alone.
    /// </summary>
    public static void GoToSymbolLocation(ISymbol symbol)
    {
        var location = symbol?.Locations.FirstOrDefault(l => l.IsInSource);
        if (location != null)
        {
            GoToFileLocation(location.SourceTree.FilePath, location.ToDebuggerPosition());
        }
    }

    public static void GoToFileLocation(string filePath, DebuggerPosition position)
    {
        var dte = VisualStudioServices.Dte;
        dte.ItemOperations.OpenFile(filePath, Constants.vsViewKindTextView);
        if (dte.ActiveDocument != null)
        {
            ((TextSelection)dte.ActiveDocument.Selection).MoveToLineAndOffset(position.Line, position.Column);
        }
    }
}
