using System.Windows;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Places the data tip of a LINQ operator's items near the code of the query.
    /// </summary>
    public interface IDataTipPositionCalculator
    {
        bool TryCalculateDataTipPositionForNode(SyntaxNode syntaxNode, Point lineLeftPositionInWindowCoordinates, out Point windowTopLeftInWindowCoordinates);

        bool TryFixWindowPossitionIfNeeded(SyntaxNode syntaxNode, Hud.PartDataTip.PartDataTipWindow windowToShow);
    }
}
