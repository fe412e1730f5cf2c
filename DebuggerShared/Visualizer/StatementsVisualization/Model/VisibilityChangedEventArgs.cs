/*
 * Event data that records whether something has just been shown or hidden.
 */
using System;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    public class VisibilityChangedEventArgs : EventArgs
    {
        public VisibilityChangedEventArgs(bool isShown)
        {
            IsShown = isShown;
        }

        public bool IsShown { get; private set; }
    }
}
