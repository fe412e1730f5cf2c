/*
 * Converts a bound WatchTreeNode into an ExpressionTextAndValue, built by WatchContextData from
 * the node's tree context. Non-node input or a null result returns Binding.DoNothing, so the
 * target keeps its current value.
 */
using DebuggerShared.Visualizer.Factory;
using System.Globalization;
using System;
using System.Windows.Data;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public class WatchTreeNodeToETAVConverter : IValueConverter
    {
        /// <summary>
        /// Write-only from outside, so it is meant to be set in markup; true asks for the first
        /// expression, false for the single one.
        /// </summary>
        public bool AllowFirstETAVNotJustSingle { private get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var node = value as WatchTreeNode;

            if (node == null)
            {
                return Binding.DoNothing;
            }
            var etav = default(ContextMenuProvider.Factory.ExpressionTextAndValue);
            if (this.AllowFirstETAVNotJustSingle)
            {
                etav = new WatchContextData(node.Tree.Context, node).GetFirstExpressionTextAndValue();
            }
            else
            {
                etav = new WatchContextData(node.Tree.Context, node).GetSingleExpressionTextAndValue();
            }
            
            // A null result means no expression was found, so the binding leaves its target
            // unchanged.
            if (etav == null)
            {
                return Binding.DoNothing;
            }
            return etav;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion exists, so a two-way binding that reaches here
            // throws.
            throw new NotImplementedException();
        }
    }
}
