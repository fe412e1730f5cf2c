/*
 * Code-behind for the exceptions tool window view, which only sets an initial data context.
 */
using System.Windows.Controls;
using DebuggerShared.Visualizer.Exceptions.ViewModels;

namespace DebuggerShared.Visualizer.Exceptions
{
    /// <summary>
    /// Interaction logic for ExceptionsControl.xaml
    /// </summary>
    public partial class ExceptionsControl : UserControl
    {
        public ExceptionsControl()
        {
            InitializeComponent();
            // An empty collection gives bindings a context until the engine assigns its own
            // details view model.
            DataContext = new ExceptionsDetailsViewModel(new System.Collections.ObjectModel.ObservableCollection<ExceptionsToolWindowViewModel>());
        }
    }
}
