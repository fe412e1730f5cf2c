/*
 * A WPF user control whose markup is empty and which only exposes a bindable list of booleans,
 * each flagging whether a scroll hit is highlighted.
 */
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DebuggerShared.UI.Controls
{
    /// <summary>
    ///     Interaction logic for ScrollHitHighlighter.xaml
    /// </summary>
    public partial class ScrollHitHighlighter
    {
        public ScrollHitHighlighter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so bindings can supply the list; until one is set,
        /// every instance reads the same empty default.
        /// </summary>
        public static readonly DependencyProperty HighlightedItemsProperty =
            DependencyProperty.Register(nameof(HighlightedItems), typeof(IList<bool>), typeof(ScrollHitHighlighter),
                new PropertyMetadata(Enumerable.Empty<bool>()));

        public IList<bool> HighlightedItems
        {
            get { return (IList<bool>)GetValue(HighlightedItemsProperty); }
            set { SetValue(HighlightedItemsProperty, value); }
        }
    }
}
