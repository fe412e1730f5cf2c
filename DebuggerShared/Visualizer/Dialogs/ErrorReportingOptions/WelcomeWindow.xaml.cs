/*
 * Welcome screen bound to the view model it is given. The dismiss handler has the view model turn
 * the screen off and save that choice, then closes the window.
 */
using System.Windows;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Dialogs.ErrorReportingOptions
{
    public partial class WelcomeWindow
    {
        private readonly WelcomeWindowViewModel _dataContext;
        public WelcomeWindow(WelcomeWindowViewModel dataContext)
        {
            _dataContext = dataContext;

            InitializeComponent();
            // The same instance is kept in _dataContext, so the dismiss handler acts on exactly
            // the object the bindings edit.
            DataContext = dataContext;
        }

        private void CloseAndDontShowAnymore(object sender, RoutedEventArgs e)
        {
            _dataContext.DontShowAgain();
            Close();
        }
    }
}
