/*
 * Moves a canvas element up so it sits just above the highest sibling it overlaps. Overlap is
 * tested on integer rectangles built from Canvas.Left, Canvas.Top and the elements' actual sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using DebuggerShared.Extension_Methods;
using Point = System.Windows.Point;

namespace DebuggerShared.Hud
{
    public static class OverlappingCorrector
    {
        public static Point CorrectPositionWhenOverlapping<T>(IEnumerable<T> elements, T element) where T
                : FrameworkElement
        {
            var defaultPosition = new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
            // Siblings without a canvas position give no rectangle and are left out.
            var overlappingOthers = elements.Where(kvp => !kvp.Equals(element))
                                            .Select(CalculateRectangleOfAdornment)
                                            .WhereNotNull()
                                            .Select(r => r.Value)
                                            .ToList();
            var currRectangle = CalculateRectangleOfAdornment(element);
            // The element itself needs Canvas.Left and Canvas.Top set, since its rectangle is read
            // through Value. An all-zero sibling rectangle never counts as overlapping.
            if (overlappingOthers.None(r => r.IntersectsWith(currRectangle.Value) && !r.IsEmpty)) return defaultPosition;
            var highestOverlappingAdorner = overlappingOthers.Where(r => r.IntersectsWith(currRectangle.Value) && !r.IsEmpty).OrderBy(r => r.Y).FirstOrDefault();
            // Example: an element with top 100 and height 20 overlaps siblings at Y 95 and 110.
            // The smallest Y, 95, gives a new top of 75, and left stays unchanged.
            return new Point(defaultPosition.X, highestOverlappingAdorner.Y - currRectangle.Value.Height);
        }


        private static Rectangle? CalculateRectangleOfAdornment(FrameworkElement element)
        {
            var widthOfContainer = Canvas.GetLeft(element);
            var heightOfContainer = Canvas.GetTop(element);
            if (Double.IsNaN(widthOfContainer) || Double.IsNaN(heightOfContainer))
            {
                return null;
            }

            var containerPosition = new Point(widthOfContainer, heightOfContainer);
            return new Rectangle((int)containerPosition.X, (int)containerPosition.Y, (int)element.ActualWidth, (int)element.ActualHeight);
        }


    }
}
