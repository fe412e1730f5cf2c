using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// The counter shown under a LINQ operator: its selected item out of the items it produced, with buttons to step through them.
    /// Dragging over the counter scrubs through the items and shows the part's data tip.
    /// </summary>
    public partial class FluentExpressionPartView : UserControl
    {
        public FluentExpressionPartView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Counter.DataContextChanged += OnCounterDataContextChanged;
        }

        /// <summary>
        /// Views are pooled: each part the view is given gets its own scrubbing behavior, the previous one goes
        /// (here, while the counter still holds the previous part).
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var behaviors = Interaction.GetBehaviors(Counter);
            foreach (var previous in behaviors.OfType<FluentPartDataTipScrubbingBehavior>().ToList())
            {
                previous.Dispose();
                behaviors.Remove(previous);
            }
        }

        /// <summary>
        /// The counter inherits the part after the view's DataContextChanged; the behavior reads it from the counter when attached.
        /// </summary>
        private void OnCounterDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is FluentExpressionPartViewModel)
            {
                Interaction.GetBehaviors(Counter).Add(new FluentPartDataTipScrubbingBehavior { Connection = Connection });
            }
        }
    }
}
