// A stand-in for GraphSharp's GraphLayout control, which NuGet doesn't serve here. The project
// only subclasses the control type and places it in XAML, so that is all this holds.
using System.Windows.Controls;
using QuickGraph;

namespace GraphSharp.Controls
{
    public class GraphLayout<TVertex, TEdge, TGraph> : Control
        where TEdge : IEdge<TVertex>
        where TGraph : class, IBidirectionalGraph<TVertex, TEdge>
    {
    }
}
