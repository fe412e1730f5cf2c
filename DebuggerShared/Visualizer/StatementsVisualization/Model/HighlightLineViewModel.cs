/*
 * Provides view-model data for one highlight bar drawn over an expression, and turns a syntax
 * node's on-screen rectangles into a frame anchored at the complete expression's top-left corner.
 * Horizontal position and width are each stored as a fixed original value plus an adjustable
 * amount. Changing the adjustable amount raises change notifications for both the amount and the
 * derived total, so bindings to the total refresh too. Both end marks start switched on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{

    public class HighlightLineViewModel : ObservableObject
    {
        private double _widthPadding;
        private double _leftOffset;

        public HighlightLineViewModel(double left, double top, double width, Brush color)
        {
            // The constructor values are kept as the originals, so later offsets and padding never
            // overwrite them.
            OriginalLeft = left;
            Top = top;
            OriginalWidth = width;
            Color = color;
            StartMark = true;
            EndMark = true;
        }

        [UsedImplicitly]
        public double OriginalLeft { get; set; }
        /// <summary>
        /// This is a shift on top of OriginalLeft. Setting it also raises "Left" because Left is
        /// computed from it and has no setter of its own.
        /// </summary>
        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value; RaisePropertyChanged("LeftOffset");
                RaisePropertyChanged("Left");
            }
        }
        /// <summary>
        /// For example, OriginalLeft 10 with LeftOffset -2 gives Left 8.
        /// </summary>
        public double Left => OriginalLeft + LeftOffset;

        [UsedImplicitly]
        public double Top { get; set; }

        public double OriginalWidth { get; set; }
        public Brush Color { get; set; }

        /// <summary>
        /// This is padding on top of OriginalWidth. Setting it also raises "Width" so bindings to
        /// the computed width update.
        /// </summary>
        public double WidthPadding
        {
            get { return _widthPadding; }
            set
            {
                _widthPadding = value;
                RaisePropertyChanged("WidthPadding");
                RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        /// For example, OriginalWidth 40 with WidthPadding 6 gives Width 46.
        /// </summary>
        public double Width => OriginalWidth + WidthPadding;

        [UsedImplicitly]
        public bool StartMark { get; set; }
        [UsedImplicitly]
        public bool EndMark { get; set; }

        /// <summary>
        /// Yields one LocationRect for each rectangle of a node that may span several lines. Each
        /// keeps its location and has its position shifted by the negative of the corner point, so
        /// highlights can be placed inside the complete expression's frame. The sequence is lazy,
        /// so the view is queried only when it is enumerated.
        /// </summary>
        public static IEnumerable<LocationRect> CalculateExpressionOffsetRects(IVsTextView viewWithExpression, SyntaxNode expression, Point completeExpressionLeftTopCorner)
        {
            return expression.GetMultiLineNodeClientRect(viewWithExpression)
                .Select(lr =>
                {
                    lr.Rect.Offset(-completeExpressionLeftTopCorner.X, -completeExpressionLeftTopCorner.Y);
                    var rect = new Rect(lr.Rect.X - completeExpressionLeftTopCorner.X, lr.Rect.Y - completeExpressionLeftTopCorner.Y, lr.Rect.Width, lr.Rect.Height);
                    return new LocationRect(lr.Location, rect);
                });
        }
    }
}
