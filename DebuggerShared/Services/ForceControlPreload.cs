/*
 * Renders one offscreen instance of each watch control at startup, so WPF loads their XAML then.
 * Each control gets one placeholder row, is hosted in its own Viewbox, laid out at 200 by 200 and
 * rendered into a throwaway bitmap.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
namespace DebuggerShared.Services
{
    /// <summary>
    /// this thing is here to force WPF to compile some of our XAMLs from within a state friendly to our extension.
    /// We found out that for some reason the WPF render engine loads and compiles some XAMLs whenever we call RaiseChangedForIndivisualReferencedValueItem. Since it takes loads of time that eventually leads to an exception.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ForceControlPreload : IStartable
    {
        public bool CanWaitForIdle => true;

        public void Start()
        {
            // A single "n/a" value gives each control something to bind and template, so its item
            // visuals are built too.
            var generic = new GenericWatchControl {VariablesToShow = new[] {new InvalidDataValue("n/a", "n/a", "n/a", false, false, false)}};
            var fluent = new FluentGenericWatchControl { VariablesToShow = new[] { new InvalidDataValue("n/a", "n/a", "n/a", false, false, false) } };
            this.ForceLoadControl(generic);
            this.ForceLoadControl(fluent);
        }

        private void ForceLoadControl(System.Windows.Controls.Control item)
        {
            // Each control gets a new Viewbox, since a WPF element may have only one visual
            // parent.
            var viewbox = new System.Windows.Controls.Viewbox();
            viewbox.Child = item;
            viewbox.Measure(new Size(200, 200));
            viewbox.Arrange(new Rect(0, 0, 200, 200));
            viewbox.UpdateLayout();

            // Rendering into a 200x200-pixel, 150 DPI bitmap forces the full visual tree to be
            // built; the bitmap is then discarded.
            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(200, 200, 150, 150, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(viewbox);
        }
    }
}
