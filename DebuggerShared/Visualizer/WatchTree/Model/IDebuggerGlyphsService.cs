using System.Windows.Controls;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>
    /// The icons beside watch tree nodes and symbols.
    /// </summary>
    public interface IDebuggerGlyphsService
    {
        Image GetImage(WatchTreeNode node);

        Image GetImage(ISymbol forSymbol);
    }
}
