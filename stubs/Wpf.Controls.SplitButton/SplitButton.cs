// A stand-in for the Wpf.Controls.SplitButton library, which isn't served: only the type the
// project makes (SimplifyVisualizationController's static constructor creates one so the WPF
// control library is loaded before the HUD uses it).
using System.Windows.Controls;

namespace Wpf.Controls
{
    public class SplitButton : Button
    {
    }
}
