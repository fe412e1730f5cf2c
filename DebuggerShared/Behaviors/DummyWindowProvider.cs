using System;
using System.Windows;

namespace DebuggerShared.Behaviors
{
    /// <summary>
    /// The provider a ToolTipBehavior has until one is set: it shows no window, so Closed never fires.
    /// </summary>
    public class DummyWindowProvider : IShowWindowProvider
    {
        public bool ShowWindowOn(FrameworkElement element)
        {
            return false;
        }

        public event EventHandler Closed
        {
            add { }
            remove { }
        }
    }
}
