/*
 * Code-behind for the Simplify joystick user control; its constructor only loads the XAML content
 * through InitializeComponent.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    #region Using Directives

    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Interaction logic for SimplifyJoystick.xaml
    /// </summary>
    public partial class SimplifyJoystick : UserControl
    {
        public SimplifyJoystick()
        {
            this.InitializeComponent();
        }
    }
}
