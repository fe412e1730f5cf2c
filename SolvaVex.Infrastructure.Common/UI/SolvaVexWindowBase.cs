using System;
using System.Windows;

namespace SolvaVex.Infrastructure.Common.UI
{
    /// <summary>
    /// Base of the add-on's own windows. ActiveSolvaVexWindow is the add-on window the user is in
    /// (one of these, or a dialog that sets it the same way), or null when none is active.
    /// </summary>
    public class SolvaVexWindowBase : Window
    {
        public static Window ActiveSolvaVexWindow { get; set; }

        protected override void OnActivated(EventArgs e)
        {
            ActiveSolvaVexWindow = this;
            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            if (ActiveSolvaVexWindow == this)
            {
                ActiveSolvaVexWindow = null;
            }
            base.OnDeactivated(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (ActiveSolvaVexWindow == this)
            {
                ActiveSolvaVexWindow = null;
            }
            base.OnClosed(e);
        }
    }
}
