using System.Windows.Controls;

namespace SolvaVex.DebuggerShared.Pro.UI {
    /// <summary>
    /// Interaction logic for InfoTipContainer.xaml
    /// </summary>
    public partial class InfoTipContainer : UserControl {
        public InfoTipContainer() {
            InitializeComponent();
        }
    }
}
