/*
 * Shows a window on an element, returning whether it did so, and raises Closed afterwards;
 * ToolTipBehavior relies on both.
 */
using System;
using System.Windows;

namespace DebuggerShared.Behaviors
{
    public interface IShowWindowProvider
    {
        bool ShowWindowOn(FrameworkElement element);

        event EventHandler Closed;
    }
}
