/*
 * Chooses a tooltip template by debugging state: an item in debug gets TextDataTemplate, and one
 * not in debug gets SnapshotDataTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public class ToolTipTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SnapshotDataTemplate { get; set; }

        public DataTemplate TextDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var onDebugging = item as ISupportDebuggingState;
            if (onDebugging == null)
            {
                // Items that don't implement ISupportDebuggingState fall back to the base
                // selector, which returns null by default.
                return base.SelectTemplate(item, container);
            }
            if (onDebugging.IsInDebug)
            {
                return TextDataTemplate;
            }
            return SnapshotDataTemplate;
        }
    }
}
