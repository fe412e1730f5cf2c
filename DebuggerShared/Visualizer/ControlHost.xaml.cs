/*
 * Window that displays an arbitrary FrameworkElement supplied through its Content dependency
 * property; it acts as its own DataContext so the XAML can bind to that property.
 */
using System.Windows;
using System.Windows.Controls;
using SolvaVex.Infrastructure.Common.UI;

namespace DebuggerShared.Visualizer
{
    /// <summary>
    /// Interaction logic for ControlHost.xaml
    /// </summary>
    public partial class ControlHost : SolvaVexWindowBase
    {
        public ControlHost()
        {
            InitializeComponent();
            // Set after InitializeComponent so the bindings declared in XAML resolve against this
            // window's properties.
            DataContext = this;
        }

        public FrameworkElement Content {
            get { return (FrameworkElement)GetValue( ContentProperty ); }
            set { SetValue( ContentProperty, value ); }
        }


        /// <summary>
        /// Registered on ControlHost with a default of null, so the window shows nothing until
        /// Content is assigned.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register( "Content", typeof(FrameworkElement), typeof(ControlHost), new PropertyMetadata( null ) );
    }
}
