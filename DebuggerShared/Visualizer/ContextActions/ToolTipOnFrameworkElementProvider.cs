/*
 * Attached properties that show a tooltip on a FrameworkElement only when its content is wider
 * than the space it was given. Turning AutoTooltip on computes the tooltip once and then
 * subscribes to SizeChanged so it is recomputed on every resize; turning it off only unsubscribes
 * and leaves the last tooltip in place. TooltipTextProperty has no change callback, so text set
 * after AutoTooltip is turned on is first used at the next size change.
 */
using System.Windows;
using System.Windows.Controls;

namespace DebuggerShared.Visualizer.ContextActions
{
    public class ToolTipOnFrameworkElementProvider
    {
        public static readonly DependencyProperty AutoTooltipProperty =
            DependencyProperty.RegisterAttached("AutoTooltip", typeof(bool), typeof(ToolTipOnFrameworkElementProvider),
                new PropertyMetadata(default(bool), OnAutoTooltipPropertyChanged));

        public static readonly DependencyProperty TooltipTextProperty =
            DependencyProperty.RegisterAttached("TooltipText", typeof(string), typeof(ToolTipOnFrameworkElementProvider), new PropertyMetadata(default(string)));

        public static bool GetAutoTooltip(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoTooltipProperty);
        }

        public static void SetAutoTooltip(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoTooltipProperty, value);
        }

        public static void SetTooltipText(DependencyObject element, string value)
        {
            element.SetValue(TooltipTextProperty, value);
        }

        public static string GetTooltipText(DependencyObject element)
        {
            return (string)element.GetValue(TooltipTextProperty);
        }

        private static void OnAutoTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElements have sizes to compare, so on other objects the property is
            // stored but does nothing.
            var element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (e.NewValue.Equals(true))
            {
                ComputeAutoTooltip(element);
                // The handler is static and shared, so the element is read back from sender rather
                // than captured.
                element.SizeChanged += ElementSizeChanged;
            }
            else
            {
                element.SizeChanged -= ElementSizeChanged;
            }
        }

        private static void ElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ComputeAutoTooltip(sender as FrameworkElement);
        }

        private static void ComputeAutoTooltip(FrameworkElement element)
        {
            // Measuring with unlimited space yields the width the content would take unclipped.
            // For example, with ActualWidth 80 and a desired width of 120 the tooltip text is set;
            // with a desired width of 60 the tooltip is cleared to null.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var desiredWidth = element.DesiredSize.Width;
            var tooltip = GetTooltipText(element);
            ToolTipService.SetToolTip(element, element.ActualWidth < desiredWidth ? tooltip : null);
        }
    }
}
