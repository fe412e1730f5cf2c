/*
 * Attached properties that report where an element sits on screen. Setting Observe to true hooks
 * the element's LayoutUpdated event and writes the screen position of its top-left corner into
 * ObservedScreenCoordinates, once right away and again after each layout pass; setting it to false
 * unhooks the handler. XAML can bind ObservedScreenCoordinates to place other content relative to
 * the element.
 */
using System;
using System.Windows;
using log4net.Util;

namespace DebuggerShared.QuickActions.QuickActions {
    public static class ScreenCoordinatesObserver {
        public static readonly DependencyProperty ObserveProperty = DependencyProperty.RegisterAttached(
            "Observe", typeof(bool), typeof(ScreenCoordinatesObserver),
            new FrameworkPropertyMetadata( OnObserveChanged ) );

        public static readonly DependencyProperty ObservedScreenCoordinatesProperty =
            DependencyProperty.RegisterAttached( "ObservedScreenCoordinates", typeof(Point),
                typeof(ScreenCoordinatesObserver) );

        public static bool GetObserve( FrameworkElement frameworkElement ) {
            return (bool)frameworkElement.GetValue( ObserveProperty );
        }

        public static void SetObserve( FrameworkElement frameworkElement, bool observe ) {
            frameworkElement.SetValue( ObserveProperty, observe );
        }

        public static Point GetObservedScreenCoordinates( FrameworkElement frameworkElement ) {
            return (Point)frameworkElement.GetValue( ObservedScreenCoordinatesProperty );
        }

        public static void SetObservedScreenCoordinates( FrameworkElement frameworkElement, Point location ) {
            frameworkElement.SetValue( ObservedScreenCoordinatesProperty, location );
        }

        private static void OnObserveChanged( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e ) {
            var frameworkElement = (FrameworkElement)dependencyObject;
            if ( (bool)e.NewValue ) {
               // The closure captures this element, so each observed element gets its own handler.
               EventHandler handler = (sender, eventArgs) => { UpdateObservedCoordinatesForFrameworkElement( frameworkElement ); };
                // The handler is kept in Tag so the false branch can remove the same delegate; Tag
                // must not be reassigned while observing.
                frameworkElement.Tag = handler;
                frameworkElement.LayoutUpdated += handler;
                UpdateObservedCoordinatesForFrameworkElement( frameworkElement );
            } else {
                frameworkElement.LayoutUpdated -= (EventHandler)frameworkElement.Tag;
            }
        }

        private static void UpdateObservedCoordinatesForFrameworkElement( FrameworkElement frameworkElement ) {
            // While the element is hidden the last reported coordinates are kept unchanged.
            if(!frameworkElement.IsVisible) return;
            // SetCurrentValue leaves any binding on the property in place, where SetValue would
            // replace it; new Point() is the element's own top-left corner, (0,0).
            frameworkElement.SetCurrentValue( ObservedScreenCoordinatesProperty,
                frameworkElement.PointToScreen( new Point() ) );
        }
    }
}
