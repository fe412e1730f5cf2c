/*
 * Manages a topmost tool window that holds a PinnedControl bound to a PinnedViewModel. Draw builds
 * the window on its first call and only shows it on later ones. Show and Hide toggle it, and Clear
 * empties the values and closes it. The Closed handler resets the field, so the next Draw builds a
 * new window. Placement reads the windows of the controls passed in at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DebuggerShared.Visualizer.Pinned.Control;

namespace DebuggerShared.Visualizer.Pinned
{
    /// <summary>
    /// One pinned container: a small window with a PinnedControl showing the pinned values. A new window opens below
    /// the ones already open, so they don't cover each other; it hides in design mode and shows again at the next break.
    /// </summary>
    public class PinnedVisualization
    {
        /// <summary>
        /// The gap, in device-independent pixels, left between stacked windows and below the top of
        /// the work area.
        /// </summary>
        private const double Offset = 30;

        private readonly IEnumerable<PinnedControl> _openedPinnedControls;
        private Window _window;

        public PinnedVisualization(PinnedVisualizationController controller, IEnumerable<PinnedControl> openedPinnedControls)
        {
            // Copied with ToList, so controls added to the caller's sequence later are not
            // considered when placing.
            _openedPinnedControls = openedPinnedControls.ToList();
            ViewModel = new PinnedViewModel(controller, null);
        }

        public PinnedViewModel ViewModel { get; }

        public PinnedControl Control { get; private set; }

        public void Draw()
        {
            if (_window != null)
            {
                Show();
                return;
            }

            Control = new PinnedControl(ViewModel);
            _window = new Window
            {
                Content = Control,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                Topmost = true,
                Title = ViewModel.ContainerId,
                WindowStartupLocation = WindowStartupLocation.Manual
            };
            // Controls not in any window are dropped. Example: windows with Top 100 and height
            // 200, and Top 350 and height 80, give Top max(300, 430) + 30 = 460 and the larger of
            // their Lefts. With no windows, Left is half the work area's right edge and Top is 30
            // below its top.
            var below = _openedPinnedControls.Select(Window.GetWindow).Where(w => w != null).ToList();
            _window.Left = below.Count == 0 ? SystemParameters.WorkArea.Right / 2 : below.Max(w => w.Left);
            _window.Top = below.Count == 0 ? SystemParameters.WorkArea.Top + Offset : below.Max(w => w.Top + w.ActualHeight) + Offset;
            _window.Closed += (sender, args) => _window = null;
            _window.Show();
        }

        public void Show()
        {
            _window?.Show();
        }

        public void Hide()
        {
            _window?.Hide();
        }

        public void Clear()
        {
            ViewModel.Values.Clear();
            _window?.Close();
            _window = null;
        }

        public void NotifyReevaluationRequires()
        {
            Control?.NotifyRefreshRequired();
        }

        public void OnEnterDesignMode()
        {
            Control?.OnDebuggingSessionEnded();
        }
    }
}
