/*
 * Code-behind for the setter-breakpoint hit notification; the constructor only calls
 * InitializeComponent to load the XAML.
 */
using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.SetterBreakpointHit
{
    public partial class SetterBreakpointHitNotificationView : UserControl
    {
        public SetterBreakpointHitNotificationView()
        {
            InitializeComponent();
        }

    }
}
