/*
 * Event data carrying the Visual Studio theme that became active, set once in the constructor.
 */
using System;
using DebuggerShared.Services;

namespace DebuggerShared.Themes
{
   public class ThemeChangedEventArgs : EventArgs
    {
        public VsTheme Theme {
            get;
            private set;
        }

        public ThemeChangedEventArgs(VsTheme theme)
        {
            Theme = theme;
        }
    }
}
