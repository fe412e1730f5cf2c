/*
 * Code-behind for the shortcuts view. It only loads the XAML-defined content.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    /// <summary>
    /// Interaction logic for ShortcutView.xaml
    /// </summary>
    public partial class ShortcutView : UserControl 
    {
        public ShortcutView()
        {
            InitializeComponent();
        }
    }
}
