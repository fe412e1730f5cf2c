/*
 * Base for watch commands that act on exactly one tree node: it seals the context-based hooks,
 * turns the selection into a single node through GetSingleNodeOrNull, and disables the command
 * when that yields null.
 */
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    public abstract class SingleWatchTreeNodeCommand : WatchCommand
    {
        protected abstract bool CanExecuteImpl(WatchTreeNode node);

        protected abstract void ExecuteImpl(WatchTreeNode node);

        protected sealed override bool CanExecuteImpl(WatchContextData context)
        {
            var node = context.GetSingleNodeOrNull();
            return node != null && CanExecuteImpl(node);
        }

        protected sealed override void ExecuteImpl(WatchContextData context)
        {
            ExecuteImpl(context.GetSingleNodeOrNull());
        }
    }
}
