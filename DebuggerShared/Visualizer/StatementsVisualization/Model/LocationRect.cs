using System.Windows;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>
    /// The rectangle a piece of code covers on one line of the editor, with the code position it starts at.
    /// </summary>
    public class LocationRect
    {
        public LocationRect(DebuggerPosition location, Rect rect)
        {
            Location = location;
            Rect = rect;
        }

        public DebuggerPosition Location { get; private set; }

        public Rect Rect { get; private set; }
    }
}
