/*
 * Contract for behaviours that produce a copy of themselves as a Behavior.
 */
using System.Windows.Interactivity;

namespace DebuggerShared.Commands.QuickActions.Context
{
    public interface ISolvaVexBehaviour
    {
        Behavior CloneBehavior();
    }
}
