/*
 * Base for watch commands that add a selected node's value to a breakpoint being edited through a
 * TController. It holds the shared enablement checks and leaves CanAdd and ExecuteImpl to
 * subclasses.
 */
using System.Linq;
using DebuggerShared.Commands;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Commands.Watch
{
    public abstract class AddToCurrentlyEditedBreakpointCommandBase<TController> : SingleWatchTreeNodeCommand
    {
        protected readonly TController _controller;

        protected abstract bool CanAdd(WatchTreeNode node);

        protected AddToCurrentlyEditedBreakpointCommandBase(TController controller)
        {
            _controller = controller;
        }

        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            // Called before the flag is read. Nodes that are not showing a regular debug value are
            // refused.
            node.LoadValueForEachColumn();
            if (!node._showingRegularDebugValue)
            {
                return false;
            }

            // Single() throws unless exactly one value is shown, and the cast expects a
            // DebugValue. CanAdd runs last, only after the shared checks pass.
            return
                !((DebugValue)node.GetValuesShownInNode().Single()).IsMethodReturnValue()
                && node.Tree.Context != SolvaVexContext.Exception
                && CanAdd(node);
        }

        protected abstract override void ExecuteImpl(WatchTreeNode node);
    }
}
