using System.Windows.Controls;

namespace DebuggerShared.Hud.Implementation.Precognition.GreenArrowNextLine
{
    /// <summary>
    /// The green arrow drawn at the line precognition says runs next.
    /// </summary>
    public partial class GreenArrowView : UserControl
    {
        public GreenArrowView()
        {
            InitializeComponent();
        }
    }
}
