using System.Windows;
using Microsoft.VisualStudio.Text.Editor;

namespace Visualizer2010.Margin
{
    /// <summary>
    /// The editor margin QuickActionMarginProvider creates, one per text view; its MarginController
    /// fills the QuickActionsViewModel it shows and sets its Width (0 while quick actions are off).
    /// </summary>
    public partial class QuickActionMargin : IWpfTextViewMargin
    {
        public QuickActionMargin()
        {
            InitializeComponent();
            DataContext = new QuickActionsViewModel();
        }

        public FrameworkElement VisualElement => this;

        public double MarginSize => ActualWidth;

        public bool Enabled => true;

        public ITextViewMargin GetTextViewMargin(string marginName)
        {
            return marginName == "QuickActionMargin" ? this : null;
        }

        public void Dispose()
        {
        }
    }
}
