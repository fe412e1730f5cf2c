/*
 * Code-behind for a draggable modeless window used to pick a comparison candidate. The constructor
 * makes a mouse down start a drag, and hands the window's Close to the view model whenever the
 * data context changes. On every size change it places the window next to the current data tip
 * window, focuses it and keeps it topmost. TopWrap and LeftWrap expose the window position as
 * bindable dependency properties, and Escape closes the window.
 */
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.DataTip_replacement;
namespace DebuggerShared.Commands.Compare
{
    /// <summary>
    /// Interaction logic for ComparisonCandidateSelectorView.xaml
    /// </summary>
    public partial class ComparisonCandidateSelectorView : SolvaVexModelessWindow
    {
        /// <summary>
        /// A binding calls SetValue directly and skips the CLR setter, so this callback is what
        /// moves the window when TopWrap changes through a binding.
        /// </summary>
        public static readonly DependencyProperty TopWrapProperty = DependencyProperty.Register(
            nameof(TopWrap), typeof(double), typeof(ComparisonCandidateSelectorView), new FrameworkPropertyMetadata(0d,
                (d, e) => ((ComparisonCandidateSelectorView)d).Top = (double)e.NewValue));

        public static readonly DependencyProperty LeftWrapProperty = DependencyProperty.Register(
            nameof(LeftWrap), typeof(double), typeof(ComparisonCandidateSelectorView), new FrameworkPropertyMetadata(0d,
                (d, e) => ((ComparisonCandidateSelectorView)d).Left = (double)e.NewValue));

        public ComparisonCandidateSelectorView()
        {
            InitializeComponent();
            MouseDown += ( sender , args ) => DragMove();
            DataContextChanged += OnDataContextChanged;

            SizeChanged += ( sender, args ) =>
            {
                var dataTipWindow = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider();
                WindowsExtensions.PositionWindowRelativeToOtherWindow( this , dataTipWindow.Window );
                Focus();
                Topmost = true;
            };
        }

        /// <summary>
        /// Assumes the data context is a ComparisonCandidateSelectorViewModel; the view model
        /// closes the window through this action.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ( ( ComparisonCandidateSelectorViewModel ) DataContext ).CloseAction = Close;
        }

        /// <summary>
        /// Prevent the first tab from jumping to the button
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // After the base handler runs, Tab is marked unhandled so it keeps travelling along
            // the event route.
            if (e.Key==Key.Tab)
            {
                e.Handled = false;
            }

            if (e.Key == Key.Escape)
                Close();
        }

        public double TopWrap {
            get { return (double) GetValue(TopWrapProperty); }
            set { SetValue(TopWrapProperty, value); }
        }

        public double LeftWrap
        {
            get { return (double)GetValue(LeftWrapProperty); }
            set
            {
                Left = value;
                SetValue(LeftWrapProperty, value);
            }
        }

        private void TxtVariableToView_KeyDown(IntellisenseSessionEventData eventData)
        {
            // Marks Return as handled within the intellisense session event.
            if (eventData.Key == Key.Return)
            {
                eventData.Handled = true;
            }
        }

        private void ComparisionControl_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Focus();
        }

        private void ComparisionControl_OnLocationChanged(object sender, System.EventArgs e)
        {
            Focus();
        }
    }
}
