using System;
using System.Windows;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>Builds the element of an inter-line box when its line is laid out.</summary>
    public delegate FrameworkElement InterLineAdornmentFactory(InterLineAdornmentTag tag, IWpfTextView view, ITrackingSpan trackingSpan);

    /// <summary>Gives the space a box takes above or below its line from the element's height.</summary>
    public delegate double InterLineHeightCalculator(double adornmentHeight, IInterlineViewModel interlineViewModel);

    /// <summary>Called with the box's element once it has left the layer.</summary>
    public delegate void InterLineAdornmentRemovalCallback(IWpfTextView view, ActiveTag tag, FrameworkElement element);

    /// <summary>
    /// A box drawn between code lines. Height and HorizontalOffset are dependency properties, so
    /// they can be bound and animated; the adornment manager follows their changes.
    /// </summary>
    public class InterLineAdornmentTag : DependencyObject, ITag
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
            nameof(Height), typeof(double), typeof(InterLineAdornmentTag),
            new PropertyMetadata(0.0, (d, e) => ((InterLineAdornmentTag)d).HeightChanged?.Invoke(d, e)));

        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register(
            nameof(HorizontalOffset), typeof(double), typeof(InterLineAdornmentTag),
            new PropertyMetadata(0.0, (d, e) => ((InterLineAdornmentTag)d).HorizontalOffsetChanged?.Invoke(d, e)));

        public InterLineAdornmentTag(InterLineAdornmentFactory adornmentFactory, InterLineHeightCalculator heightCalculator,
            bool isAboveLine, HorizontalPositioningMode horizontalPositioningMode, double MarginFromRightEdge,
            InterLineAdornmentRemovalCallback removalCallback)
        {
            AdornmentFactory = adornmentFactory;
            HeightCalculator = heightCalculator;
            IsAboveLine = isAboveLine;
            HorizontalPositioningMode = horizontalPositioningMode;
            this.MarginFromRightEdge = MarginFromRightEdge;
            RemovalCallback = removalCallback;
        }

        public event DependencyPropertyChangedEventHandler HeightChanged;
        public event DependencyPropertyChangedEventHandler HorizontalOffsetChanged;

        public InterLineAdornmentFactory AdornmentFactory { get; }
        public InterLineHeightCalculator HeightCalculator { get; }
        public bool IsAboveLine { get; }
        public HorizontalPositioningMode HorizontalPositioningMode { get; }
        public double MarginFromRightEdge { get; }
        public InterLineAdornmentRemovalCallback RemovalCallback { get; }

        public Func<object, bool> CanExpandHorizontally { get; set; } = _ => false;
        public Func<ObservableObject, bool> ConserveVerticalSpace { get; set; } = _ => false;
        public double MaxExpand { get; set; }

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        public double HorizontalOffset
        {
            get => (double)GetValue(HorizontalOffsetProperty);
            set => SetValue(HorizontalOffsetProperty, value);
        }

        public bool IsAnimating => DependencyPropertyHelper.GetValueSource(this, HeightProperty).IsAnimated;
    }
}
