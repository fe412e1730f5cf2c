// A stand-in for GraphSharp's GraphLayout control, which NuGet doesn't serve here. The project
// only subclasses the control type, places it in XAML and binds the graph it shows, so that is all
// this holds (a plain stand-in: it lays nothing out).
using System.Windows;
using System.Windows.Controls;
using QuickGraph;

namespace GraphSharp.Controls
{
    public class GraphLayout<TVertex, TEdge, TGraph> : Control
        where TEdge : IEdge<TVertex>
        where TGraph : class, IBidirectionalGraph<TVertex, TEdge>
    {
        public static readonly DependencyProperty GraphProperty = DependencyProperty.Register(
            nameof(Graph), typeof(TGraph), typeof(GraphLayout<TVertex, TEdge, TGraph>));

        public TGraph Graph
        {
            get { return (TGraph)GetValue(GraphProperty); }
            set { SetValue(GraphProperty, value); }
        }
    }
}
