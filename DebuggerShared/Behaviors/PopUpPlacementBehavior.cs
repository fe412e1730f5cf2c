/*
 * Takes over where the first Popup found under the attached element is placed. It switches that
 * Popup to custom placement and returns a single point, either below the element or shifted
 * sideways by its width, with both distances scaled by the code editor's zoom factor. If the Popup
 * is not there yet when the behavior attaches, the lookup is retried once on Loaded. On detach the
 * saved placement mode and callback are put back, unless Reusable is set.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using SolvaVex.Infrastructure.Common.UI.Utils;
using DebuggerShared.Helpers;
using System.Windows.Input;
using DebuggerShared.Services;
using DebuggerShared.Extension_Methods;
using Microsoft.VisualStudio.Text.Editor;
using System.Windows.Interactivity;

namespace DebuggerShared.Behaviors
{
    public class PopUpPlacementBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Under, the default, selects the below placement; any other value selects the
        /// width-shifted placement.
        /// </summary>
        public static readonly DependencyProperty RelativePositionProperty =
	        DependencyProperty.Register("RelativePosition", typeof(PopupPosition), typeof(PopUpPlacementBehavior), new PropertyMetadata(PopupPosition.Under));

        /// <summary>
        /// When false, the zoom factor is fixed at 1, so the offsets are used unscaled.
        /// </summary>
        public static readonly DependencyProperty ChangePositionAccordingTheZoomLevelProperty =
            DependencyProperty.Register("ChangePositionAccordingTheZoomLevel", typeof(bool), typeof(PopUpPlacementBehavior), new PropertyMetadata(true));

        /// <summary>
        /// Added to the element's height before the zoom scaling, so it is given in unzoomed units.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(double), typeof(PopUpPlacementBehavior), new PropertyMetadata(0.0));

        /// <summary>
        /// When true, OnDetaching returns at once: the Popup keeps the custom placement and the
        /// Loaded handler stays subscribed.
        /// </summary>
        public static readonly DependencyProperty ReusableProperty =
            DependencyProperty.Register("Reusable", typeof(bool), typeof(PopUpPlacementBehavior), new PropertyMetadata(false));

        public PopupPosition RelativePosition
        {
            get { return (PopupPosition) GetValue(RelativePositionProperty); }
            set { SetValue(RelativePositionProperty, value); }
        }

        public bool ChangePositionAccordingTheZoomLevel
        {
            get { return (bool)GetValue(ChangePositionAccordingTheZoomLevelProperty); }
            set { SetValue(ChangePositionAccordingTheZoomLevelProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double) GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public bool Reusable
        {
            get { return (bool) GetValue(ReusableProperty); }
            set { SetValue(ReusableProperty, value); }
        }

        /// <summary>
        /// The Popup's placement mode and callback from before this behavior changed them, kept so
        /// that OnDetaching can restore them.
        /// </summary>
        private PlacementMode _previousPlacementMode;
        private CustomPopupPlacementCallback _previousCallback;
        private Popup _menuItemPopUp;

        protected override void OnAttached()
        {
            base.OnAttached();
            Initialize();
        }

        /// <summary>
        /// Before the Popup exists (for example, before the template is applied) it waits for
        /// Loaded. Removing the handler before adding it keeps a repeated call from subscribing
        /// twice.
        /// </summary>
        private void Initialize()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            if (_menuItemPopUp == null)
            {
                _menuItemPopUp = AssociatedObject.FindFirstChild<Popup>();
                if (_menuItemPopUp == null)
                {
                    AssociatedObject.Loaded -= AssociatedObject_Loaded;
                    AssociatedObject.Loaded += AssociatedObject_Loaded;
                    return;
                }
                // The current settings are saved before being overwritten. Without this, detaching
                // could not return the Popup to its own placement.
                _previousPlacementMode = _menuItemPopUp.Placement;
                _previousCallback = _menuItemPopUp.CustomPopupPlacementCallback;
                _menuItemPopUp.Placement = PlacementMode.Custom;
                _menuItemPopUp.CustomPopupPlacementCallback = CustomPopupPlacementCallback;
            }
        }

        /// <summary>
        /// Unsubscribes first so that it runs only once. If the Popup is still missing, the
        /// behavior stays inactive.
        /// </summary>
        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            if (_menuItemPopUp != null)
            {
                return;
            }

            _menuItemPopUp = AssociatedObject.FindFirstChild<Popup>();
            if (_menuItemPopUp == null)
            {
                return;
            }
            _previousPlacementMode = _menuItemPopUp.Placement;
            _previousCallback = _menuItemPopUp.CustomPopupPlacementCallback;
            _menuItemPopUp.Placement = PlacementMode.Custom;
            _menuItemPopUp.CustomPopupPlacementCallback = CustomPopupPlacementCallback;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (Reusable)
            {
                return;
            }

            if (AssociatedObject != null)
            {
                AssociatedObject.Loaded -= AssociatedObject_Loaded;                
            }

            if (_menuItemPopUp != null)
            {
                _menuItemPopUp.Placement = _previousPlacementMode;
                _menuItemPopUp.CustomPopupPlacementCallback = _previousCallback;
                // The callback and Popup references are cleared; the restored placement mode is not
                // reset.
                _previousCallback = null;
                _menuItemPopUp = null;
            }            
        }

        /// <summary>
        /// WPF calls this whenever it positions the Popup. Only one placement is returned, so WPF
        /// has no fallback position to try.
        /// </summary>
        private CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            var factorByZoomLevel = GetZoomLevelFactor();

            if (RelativePosition == PopupPosition.Under)
            {
                return PlaceMenuUnderAssosiatedObject(popupSize, targetSize, offset, factorByZoomLevel);
            }
            else
            {
                return PlaceMenuToTheLeftOfAssosiatedObject(popupSize, targetSize, offset, factorByZoomLevel);
            }
        }

        /// <summary>
        /// Uses the text view under the mouse; failing that, it uses the view of the active
        /// document. For example, a ZoomLevel of 150 gives 1.5, and with no view found the factor
        /// stays 1.0.
        /// </summary>
        private double GetZoomLevelFactor()
        {
            if (!ChangePositionAccordingTheZoomLevel)
                return 1;

            IWpfTextView mouseOverWpfTextView = Mouse.DirectlyOver.TryFindParent<IWpfTextView>();

            if (mouseOverWpfTextView == null)
            {
                var filePath = VisualStudioServices.Dte?.ActiveDocument?.FullName;
                if (!string.IsNullOrEmpty(filePath))
                {
                    var textView = filePath.FromOpenDocumentByFullFilePath();
                    if (textView != null)
                    {
                        mouseOverWpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(textView);
                    }
                }
            }

            var factorByZoomLevel = 1.0;
            if (mouseOverWpfTextView != null)
            {
                factorByZoomLevel = mouseOverWpfTextView.ZoomLevel / 100.0;
            }

            return factorByZoomLevel;
        }

        private CustomPopupPlacement[] PlaceMenuUnderAssosiatedObject(Size popupSize, Size targetSize, Point offset, double factorByZoomLevel)
        {
            var x = offset.X;
            // Example: with height 20, VerticalOffset 4 and a factor of 1.5, y is offset.Y + 36.
            // Only y goes through ConvertFromWpfToPhysicalCoordinate; x stays as given.
            var y = offset.Y + (AssociatedObject.ActualHeight + VerticalOffset) * factorByZoomLevel;
            var physicalLocation = WpfUtils.ConvertFromWpfToPhysicalCoordinate(new Point(0, y));
            y = physicalLocation.Y;
            return new []{new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.Horizontal)};            
        }


        private CustomPopupPlacement[] PlaceMenuToTheLeftOfAssosiatedObject(Size popupSize, Size targetSize, Point offset, double factorByZoomLevel)
        {
            // Example: with width 100 and a factor of 1.5, x is offset.X + 150; y is left as WPF
            // supplied it.
            var x = offset.X + AssociatedObject.ActualWidth * factorByZoomLevel;
            var y = offset.Y;
            return new []{ new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.Horizontal) };
        }
    }
}
