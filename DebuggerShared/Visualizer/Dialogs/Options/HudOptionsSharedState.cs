/*
 * Holds the current label settings as change-notifying properties: font size, corner style,
 * maximum expression width, whether labels sit above the line, and four colours. Each setter goes
 * through the base class Set method, and the watchdog fills every property from saved settings and
 * the current theme.
 */
using System.Windows.Media;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public class HudOptionsSharedState : ObservableObject
    {
        /// <summary>
        /// Whole units, copied straight from the saved annotation font size.
        /// </summary>
        private int _fontSize;
        public int FontSize
        {
            get { return _fontSize; }
            set { Set(ref _fontSize, value); }
        }

        private AnnotationCornerStyleType _annotationCornerStyle;
        public AnnotationCornerStyleType AnnotationCornerStyle
        {
            get { return _annotationCornerStyle; }
            set { Set(ref _annotationCornerStyle, value); }
        }

        private int _maxExpressionWidth;
        public int MaxExpressionWidth
        {
            get { return _maxExpressionWidth; }
            set { Set(ref _maxExpressionWidth, value); }
        }

        private bool _isAnnotationAboveLine;
        public bool IsAnnotationAboveLine
        {
            get { return _isAnnotationAboveLine; }
            set { Set(ref _isAnnotationAboveLine, value); }
        }

        /// <summary>
        /// Each colour is stored twice, as a Color and as a SolidColorBrush; the setters do not
        /// link them, so whoever changes a colour must also replace its brush, as the watchdog
        /// does.
        /// </summary>
        private Color _primaryColor;
        public Color PrimaryColor
        {
            get { return _primaryColor; }
            set { Set(ref _primaryColor, value); }
        }

        /// <summary>
        /// A new brush object is assigned on every colour update rather than changing this brush's
        /// Color.
        /// </summary>
        private SolidColorBrush _primaryBrush;
        public SolidColorBrush PrimaryBrush
        {
            get { return _primaryBrush; }
            set { Set(ref _primaryBrush, value); }
        }

        private Color _secondaryColor;
        public Color SecondaryColor
        {
            get { return _secondaryColor; }
            set { Set(ref _secondaryColor, value); }
        }

        private SolidColorBrush _secondaryBrush;
        public SolidColorBrush SecondaryBrush
        {
            get { return _secondaryBrush; }
            set { Set(ref _secondaryBrush, value); }
        }

        /// <summary>
        /// The true and false background pairs follow the same Color-then-brush rule as the primary
        /// and secondary colours.
        /// </summary>
        private Color _trueBackgroundColor;
        public Color TrueBackgroundColor
        {
            get { return _trueBackgroundColor; }
            set { Set(ref _trueBackgroundColor, value); }
        }

        private SolidColorBrush _trueBackgroundBrush;
        public SolidColorBrush TrueBackgroundBrush
        {
            get { return _trueBackgroundBrush; }
            set { Set(ref _trueBackgroundBrush, value); }
        }

        private Color _falseBackgroundColor;
        public Color FalseBackgroundColor
        {
            get { return _falseBackgroundColor; }
            set { Set(ref _falseBackgroundColor, value); }
        }

        private SolidColorBrush _falseBackgroundBrush;
        public SolidColorBrush FalseBackgroundBrush
        {
            get { return _falseBackgroundBrush; }
            set { Set(ref _falseBackgroundBrush, value); }
        }
    }
}
