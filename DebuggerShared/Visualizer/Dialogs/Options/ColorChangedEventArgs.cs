/*
 * Event data carrying the newly selected color. Null means no color, as when the selector's
 * selection is set to null.
 */
using System;
using System.Windows.Media;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public class ColorChangedEventArgs : EventArgs
    {
        private readonly Color? _newColor;

        public ColorChangedEventArgs(Color? newColor)
        {
            _newColor = newColor;
        }

        public Color? NewColor
        {
            get { return _newColor; }
        }
    }
}
