/*
 * Splits a dotted string at its last dot and shows the two parts side by side: the prefix up to
 * and including the dot in one TextBlock, and the last segment in a second TextBlock that trims
 * with an ellipsis. Setting Text runs the property callback into SetText, which fills both
 * children, and because the property affects measure and arrange, a new layout pass follows.
 * MeasureOverride and ArrangeOverride apply the same rule: when the two natural widths together
 * exceed the space, the prefix gets no room and only the last segment is shown, trimmed at its
 * end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace SolvaVex.Infrastructure.Common.UI.Controls
{
    /// <summary>
    /// This control takes a string and trims it down to the last part of the qualified text. 
    /// If there isn't enough space leftmost text of the last qualified part is trimmed.
    /// example: a text of foo.bar.baz will be trimmed down to foo..baz 
    /// This has been tailored for our needs (fullQualifiedName).
    /// </summary>
    public class SmartTrimmingTextBlock : Panel
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SmartTrimmingTextBlock)
                , new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnTextChanged));

        public SmartTrimmingTextBlock()
        {
            // Child order is fixed here and relied on everywhere: index 0 holds the prefix, and
            // index 1 holds the last segment, the only child that trims.
            InternalChildren.Add(new TextBlock());
            InternalChildren.Add(new TextBlock {TextTrimming = TextTrimming.CharacterEllipsis});
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var smartTrimmingTextBlock = (SmartTrimmingTextBlock) dependencyObject;
            var text = (string) dependencyPropertyChangedEventArgs.NewValue;

            smartTrimmingTextBlock.SetText(text);
        }

        private void SetText(string text)
        {
            var staticTextblock = (TextBlock) InternalChildren[0];
            var trimmedTextblock = (TextBlock) InternalChildren[1];

            // LastIndexOf gives -1 when there is no dot, so the prefix becomes Substring(0, 0),
            // which is empty, and the whole text goes to child 1. For "foo.bar.baz" the index is
            // 7, giving "foo.bar." and "baz".
            text = text ?? string.Empty;
            var nameStartIndex = text.LastIndexOf('.');

            staticTextblock.Text = text.Substring(0, nameStartIndex + 1);
            trimmedTextblock.Text = text.Substring(nameStartIndex + 1);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var staticTextblock = (TextBlock) InternalChildren[0];
            var trimmedTextblock = (TextBlock) InternalChildren[1];

            // Both children are measured against the full constraint, so their desired widths are
            // their natural, untrimmed widths.
            staticTextblock.Measure(constraint);
            trimmedTextblock.Measure(constraint);

            // Example: a prefix 80 wide, a name 40 wide and a constraint 100 wide give 120 > 100,
            // so the desired size is the name's alone, 40, clamped to the constraint. With a
            // constraint of 150, the widths are summed, the heights take the larger, and the
            // result is then clamped.
            return SizeHelpers.AggregateSizes
                      ((staticTextblock.DesiredSize.Width + trimmedTextblock.DesiredSize.Width) > constraint.Width
                           ? trimmedTextblock.DesiredSize
                           : SizeHelpers.AggregateSizes(staticTextblock.DesiredSize, trimmedTextblock.DesiredSize, (d1, d2) => d1 + d2, Math.Max)
                       , constraint, Math.Min, Math.Min);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var staticTextblock = (TextBlock) InternalChildren[0];
            var trimmedTextblock = (TextBlock) InternalChildren[1];

            var actualNeededSize = SizeHelpers.AggregateSizes(staticTextblock.DesiredSize, trimmedTextblock.DesiredSize, (d1, d2) => d1 + d2, Math.Max);

            // This repeats the measure test against the final width, so an over-wide text always
            // falls back to showing the last segment only.
            if (finalSize.Width < actualNeededSize.Width)
            {
                // An empty Rect arranges the prefix at zero size, which hides it.
                staticTextblock.Arrange(new Rect());

                // The name sits at the origin with its width capped by the final width; when that
                // is less than its desired width, CharacterEllipsis trims the end of the name.
                var layout = new Rect
                    {
                        Width = Math.Min(finalSize.Width, trimmedTextblock.DesiredSize.Width),
                        Height = Math.Min(finalSize.Height, trimmedTextblock.DesiredSize.Height)
                    };

                trimmedTextblock.Arrange(layout);
            }
            else
            {
                var layout = new Rect
                    {
                        Width = staticTextblock.DesiredSize.Width,
                        Height = Math.Min(finalSize.Height, staticTextblock.DesiredSize.Height)
                    };

                staticTextblock.Arrange(layout);

                // Move the start of the trimmed text right after end of the static text,
                // This will make sure they are next to each other regardless of container width.
                layout.X = staticTextblock.DesiredSize.Width;
                layout.Width = trimmedTextblock.DesiredSize.Width;
                layout.Height = Math.Min(finalSize.Height, trimmedTextblock.DesiredSize.Height);

                trimmedTextblock.Arrange(layout);
            }

            // The full final size is returned even when the children use less.
            return finalSize;
        }
    }
}
