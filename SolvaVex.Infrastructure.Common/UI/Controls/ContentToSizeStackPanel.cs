/*
 * Lays children out in a single row or column, but when their total desired length exceeds the
 * available length, it re-measures every child with a proportionally reduced length so that the
 * set fits. Measure first asks each child for its size under the full constraint and then, if
 * needed, shrinks them. Arrange places the children back to back using the DesiredSize left by the
 * last measure. Changing Orientation re-runs measure.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SolvaVex.Infrastructure.Common.UI.Utils;


namespace SolvaVex.Infrastructure.Common.UI.Controls
{
    public class ContentToSizeStackPanel : Panel
    {
        /// <summary>
        /// The AffectsMeasure option already invalidates measure on change, and
        /// OnOrientationChanged invalidates it again.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ContentToSizeStackPanel), new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure, OnOrientationChanged));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                element.InvalidateMeasure();
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var measureSize = new Size();
            var children = InternalChildren;
            // childConstraint starts as the full constraint, so in the first pass each child may
            // claim all the available space on both axes.
            var childConstraint = constraint;

            bool horizontal = Orientation == Orientation.Horizontal;

            int count = children.Count;
            for (int i = 0; i < count; ++i)
            {
                var child = children[i];
                if (child == null)
                {
                    continue;
                }

                child.Measure(childConstraint);
                var desiredSize = child.DesiredSize;
                // Lengths add up along the stack axis, while the cross axis takes the largest
                // child.
                if (horizontal)
                {
                    measureSize.Width += desiredSize.Width;
                    measureSize.Height = Math.Max(measureSize.Height, desiredSize.Height);
                }
                else
                {
                    measureSize.Width = Math.Max(measureSize.Width, desiredSize.Width);
                    measureSize.Height += desiredSize.Height;
                }
            }

            // Overflow is how far the summed length goes past the constraint on the stack axis.
            // Zero or a negative value means everything fits, and the shrink pass is skipped.
            var overflow = horizontal ? measureSize.Width - constraint.Width : measureSize.Height - constraint.Height;

            if (DoubleUtil.GreaterThan(overflow, 0))
            {
                if (horizontal)
                {
                    // The fraction to remove is overflow divided by the total. For example, with a
                    // width of 100 and children wanting 80 and 70, the total is 150 and the
                    // overflow 50, so the fraction is 1/3. The children are re-measured at about
                    // 53.3 and 46.7, which adds up to 100.
                    var shrinkFraction = overflow / measureSize.Width;

                    for (int i = 0; i < count; ++i)
                    {
                        var child = children[i];
                        if (child == null)
                        {
                            continue;
                        }

                        // Only the stack-axis length is cut. The cross axis keeps the constraint's
                        // size carried in childConstraint.
                        childConstraint = new Size(child.DesiredSize.Width * (1 - shrinkFraction), childConstraint.Height);
                        child.Measure(childConstraint);
                    }
                }
                else
                {
                    var shrinkFraction = overflow / measureSize.Height;

                    for (int i = 0; i < count; ++i)
                    {
                        var child = children[i];
                        if (child == null)
                        {
                            continue;
                        }

                        childConstraint = new Size(childConstraint.Width, child.DesiredSize.Height * (1 - shrinkFraction));
                        child.Measure(childConstraint);
                    }
                }
            }
            // The result is built from the first-pass totals, not the shrunk sizes. AggregateSizes
            // combines them with the constraint, passing Math.Min for both width and height.
            return SizeHelpers.AggregateSizes(measureSize, constraint, Math.Min, Math.Min);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElementCollection children = InternalChildren;

            int childrenCount = children.Count;

            if (childrenCount == 0)
            {
                return arrangeSize;
            }

            var isHorizontal = Orientation == Orientation.Horizontal;
            // The rectangle starts at the panel's origin and is moved along the stack axis for
            // each child.
            var childRect = new Rect(arrangeSize);
            var offset = 0.0;
            // Arrange and Position Children.
            for (int i = 0; i < childrenCount; ++i)
            {
                var child = children[i];
                if (child == null)
                {
                    continue;
                }

                if (isHorizontal)
                {
                    // X moves by the previous child's width before this child's width is stored in
                    // offset. For example, widths of 53.3 and 46.7 place the children at x 0 and x
                    // 53.3.
                    childRect.X += offset;
                    offset = child.DesiredSize.Width;
                    childRect.Width = offset;
                    // On the cross axis each child gets at least the panel's full height, or more
                    // if its desired height is larger.
                    childRect.Height = Math.Max(arrangeSize.Height, child.DesiredSize.Height);
                }
                else
                {
                    childRect.Y += offset;
                    offset = child.DesiredSize.Height;
                    childRect.Height = offset;
                    childRect.Width = Math.Max(arrangeSize.Width, child.DesiredSize.Width);
                }

                child.Arrange(childRect);
            }

            // When there are children, the panel reports the arrangeSize it was given.
            return arrangeSize;
        }
    }
}
