/*
 * Code-behind for the export progress window; InitializeComponent loads its XAML.
 */
namespace DebuggerShared.Commands.Export
{
    public partial class ExportProgressView
    {
        public ExportProgressView()
        {
            InitializeComponent();
        }
    }
}
