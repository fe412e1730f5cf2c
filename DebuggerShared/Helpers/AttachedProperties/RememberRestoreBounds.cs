/*
 * Lets a window that implements IWindowWithRestoreBoundsSettings remember its bounds between
 * sessions, switched on through an attached IsEnabled property. Turning it on hooks the window's
 * Loaded and Closing events. Closing writes the current position and size into
 * StoredRestoreBounds, and the next Loaded reads them back. Loaded reuses the stored bounds only
 * when they are large enough and lie near the screen that holds the Visual Studio main window.
 * Otherwise the window is centred on Visual Studio.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers.Interfaces;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Interop;
using Window = System.Windows.Window;

namespace DebuggerShared.Helpers.AttachedProperties
{
    public static class RememberRestoreBounds
    {
        /// <summary>
        /// The value must be set before the window loads, because restoring happens only in the
        /// Loaded handler that this property hooks up.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),
            typeof(RememberRestoreBounds), new FrameworkPropertyMetadata(OnIsEnabledChanged));

        public static bool GetIsEnabled(IWindowWithRestoreBoundsSettings target)
        {
            if (target == null)
            {
                throw new System.ArgumentNullException("target");
            }

            return (bool)target.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(IWindowWithRestoreBoundsSettings target, bool value)
        {
            if (target == null)
            {
                throw new System.ArgumentNullException("target");
            }

            target.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// True adds the Loaded and Closing handlers and false removes them, so switching the
        /// property off also stops saving bounds on close.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var target = (IWindowWithRestoreBoundsSettings) dependencyObject;

            if ((bool)e.NewValue == true)
            {
                target.Loaded += target_Loaded;
                target.Closing += target_Closing;
            }
            else
            {
                target.Loaded -= target_Loaded;
                target.Closing -= target_Closing;
            }
        }

        /// <summary>
        /// Compares the stored bounds with the bounds of the screen that contains the Visual Studio
        /// main window, converted from physical pixels to WPF units.
        /// </summary>
        private static void target_Loaded(object sender, System.EventArgs e)
        {
            var target = (IWindowWithRestoreBoundsSettings)sender;
            var rect = target.StoredRestoreBounds.ToRectangle();
            var vsWindowRect = NativeMethods.GetWindowRect(VisualStudioServices.Dte.MainWindow.HWnd).ToRectangle();
            var vsPhysicalWindowRectConvertedToWPF = WpfUtils.ConvertFromPhysicalToWpfCoordinate(Screen.GetBounds(vsWindowRect));
            // Adds a 100-unit margin on every side, so a window may extend slightly past the
            // screen. For a screen of 0,0,1920x1080 the allowed area is -100,-100,2120x1280.
            var expandedVsWindowRect = new Rectangle(vsPhysicalWindowRectConvertedToWPF.X - 100, vsPhysicalWindowRectConvertedToWPF.Y - 100, vsPhysicalWindowRectConvertedToWPF.Width + 200, vsPhysicalWindowRectConvertedToWPF.Height + 200);
            var isWindowInsideVs = expandedVsWindowRect.Contains(rect);

            //if the window available size (height and width) is bigger than our minimum size AND the window lies within the VS window (it may exceed the VS size a little)
            if (rect.Height >= target.MinHeight && rect.Width >= target.MinWidth && isWindowInsideVs)
            {
                target.WindowStartupLocation = WindowStartupLocation.Manual;
                target.Left = rect.Left;
                target.Top = rect.Top;
                target.Height = rect.Height;
                target.Width = rect.Width;
            }
            else
            {
                //If the last window size was smaller than the Visual Studio window, take the smaller height/width
                if (rect.Height < vsPhysicalWindowRectConvertedToWPF.Height && rect.Width < vsPhysicalWindowRectConvertedToWPF.Width )
                {
                    target.Height = rect.Height;
                    target.Width = rect.Width;
                }

                ((Window)sender).CenterWindowToVisualStudioWindow();
            }
        }

        /// <summary>
        /// ActualWidth and ActualHeight give the rendered size even when Width or Height was left
        /// unset.
        /// </summary>
        private static void target_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var target = (IWindowWithRestoreBoundsSettings)sender;
			var currentRect = new System.Windows.Rect(new System.Windows.Point(target.Left, target.Top), new System.Windows.Size(target.ActualWidth, target.ActualHeight));

            target.StoredRestoreBounds = currentRect;
        }
    }
}
