/*
 * Draws a thin, semi-transparent blue line with a small dot at each end along the bottom edge of
 * an adorned element. The adorner adds itself to the element's adorner layer when constructed, and
 * is then shown and hidden by switching its visibility rather than being taken out of the layer.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public class FrameworkElementAdorner : Adorner
    {
        private readonly AdornerLayer _adornerLayer;

        public FrameworkElementAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Requires an adorner layer above the element; if none is found the Add below cannot
            // succeed.
            _adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
            _adornerLayer.Add(this);
            // This applies to the whole layer, so mouse input passes through every adorner in it
            // to the elements beneath.
            _adornerLayer.IsHitTestVisible = false;
        }

        internal void Update()
        {
            _adornerLayer.Update(AdornedElement);
            Visibility = Visibility.Visible;
        }

        public void Remove()
        {
            // The adorner stays in the layer; a later Update makes it visible again.
            Visibility = Visibility.Collapsed;
        }
        protected override void OnRender(DrawingContext drawingContext)
        { 
            // The rectangle starts at (0,0) with the element's render size, so a 100x20 element
            // gets a line from (0,20) to (100,20).
            var adornedElementRect = new Rect(AdornedElement.RenderSize);
            var brush = new SolidColorBrush(Color.FromRgb(0x7D, 0xC3, 0xF4)) { Opacity = 0.7 };
            var pen = new Pen(brush, 1.0);
            drawingContext.DrawLine(pen, adornedElementRect.BottomLeft, adornedElementRect.BottomRight);
            drawingContext.DrawEllipse(brush, pen, adornedElementRect.BottomLeft, 2, 2);
            drawingContext.DrawEllipse(brush, pen, adornedElementRect.BottomRight, 2, 2);
        }
    }
}
