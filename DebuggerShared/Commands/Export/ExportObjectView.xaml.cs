/*
 * Code-behind for a window that shows exported text in an AvalonEdit editor with search, line
 * numbers, folding and a copy-all button. The window sets its width to fit its content when it
 * loads and again whenever display settings change. It waits for the editor to receive text and
 * then shows itself modally once, and OnClosed removes the handlers the constructor added.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DebuggerShared.Extension_Methods;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Search;
using Microsoft.Win32;

namespace DebuggerShared.Commands.Export
{
    public partial class ExportObjectView
    {
        public ExportObjectView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            SearchPanel.Install(TextEditor);
            // SystemEvents is static and would keep this window alive through the handler, which
            // is why OnClosed unsubscribes it.
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
            TextEditor.TextChanged += TextEditorOnTextChanged;
        }
        protected override void OnClosed(EventArgs e)
        {
            SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
            TextEditor.TextChanged -= TextEditorOnTextChanged;
            base.OnClosed(e);
        }

        private void TextEditorOnTextChanged(object sender, EventArgs eventArgs)
        {
            if (TextEditor.Text != string.Empty)
            {
                // Unsubscribing first means this fires only for the first non-empty text, so the
                // window is shown once.
                TextEditor.TextChanged -= TextEditorOnTextChanged;
                // The call is queued rather than made directly, so the current text change
                // finishes before the modal loop blocks.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { ShowModal(); }));
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ResizeWindowToOptimalSize();
        }

        private void ResizeWindowToOptimalSize()
        {
            // These are the bounds of the screen holding the window, converted from physical
            // pixels to WPF units.
            var wpfCoordinate = Helpers.WpfUtils.ConvertFromPhysicalToWpfCoordinate(System.Windows.Forms.Screen.GetBounds(new System.Drawing.Rectangle((int)Left, (int)Top, (int)ActualWidth, (int)ActualHeight)));
            // Measuring with unbounded space yields the width the content wants.
            Measure(new Size(double.MaxValue, double.MaxValue));
            var heightThatFitsContent = DesiredSize.Width;
            var currentScreenMaxWidth = wpfCoordinate.Right - Left;
            double[] sortedDimensions = new[] { heightThatFitsContent, currentScreenMaxWidth, 1000d }.OrderBy(d => d).ToArray();

            // The result is the available width, capped, of the larger of the content width and
            // 1000: content 800 with 1500 available gives 1000, content 1200 gives 1200, and
            // content 2000 gives 1500.
            var width = Math.Abs(sortedDimensions[2] - currentScreenMaxWidth) < 0.001 ? sortedDimensions[1] : currentScreenMaxWidth;
            // This also rejects negative widths, as when the window's left edge lies past the
            // screen's right edge.
            if (width >= 0)// number is not NaN
            {
                Width = width;
            }
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            ResizeWindowToOptimalSize();
        }

        protected override void OnInitialized(EventArgs e)
        {
            TextEditor.ShowLineNumbers = true;
            base.OnInitialized(e);
        }

        private void ButtonCopy_OnClick(object sender, RoutedEventArgs e)
        {
            TextEditor.SelectAll();
            TextEditor.Copy();
            // Clearing the selection keeps the whole text from staying highlighted after the copy.
            TextEditor.SelectionLength = 0;
        }

        private void ToggleButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            BindableTextEditor.UpdateFoldings(TextEditor);
        }

        /// <summary>
        /// Provides a block of XML that can be folded 
        /// </summary>
        public sealed class XmlFoldStart : NewFolding
        {
            internal int StartLine;
        }
    }
}
