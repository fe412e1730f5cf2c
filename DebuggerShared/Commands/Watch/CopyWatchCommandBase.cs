/*
 * Shared base for the watch copy commands. Subclasses turn one node into a string, and this class
 * decides enablement and writes the joined result to the clipboard.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public abstract class CopyWatchCommandBase : WatchCommand
    {
        protected abstract string BuildString(WatchTreeNode node);
        protected override bool CanExecuteImpl(WatchContextData context)
        {
            // Enabled when at least one selected node holds a DebugValue in any column.
            return context.SelectedNodes.Any(n =>
                n.Values.Select(v => v.ObjectValue).Any(v => v is DebugValue)
                );
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            Clipboard.SetText(string.Join(Environment.NewLine, context.Tree.SelectedTreeNodes.Select(BuildString)));
        }
    }
}
