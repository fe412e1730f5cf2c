/*
 * Makes a Hyperlink open its target through UrlNavigator when the attached Launch property is
 * true, instead of navigating within WPF.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using DebuggerShared.Services;

namespace DebuggerShared.Helpers.AttachedProperties
{
    public static class DefaultBrowser
    {

        public static readonly DependencyProperty LaunchProperty =
            DependencyProperty.RegisterAttached
            ("Launch", typeof(Boolean), typeof(DefaultBrowser), new PropertyMetadata(false, DefaultBrowser_LaunchChanged));

        public static Boolean GetLaunch(Hyperlink d)
        {
            return (Boolean)d.GetValue(LaunchProperty);
        }

        public static void SetLaunch(Hyperlink d, Boolean value)
        {
            d.SetValue(LaunchProperty, value);
        }

        /// <summary>
        /// Handlers are added or removed when Launch changes, so setting it back to false stops the
        /// redirect. The default is false, so nothing happens until it is set.
        /// </summary>
        private static void DefaultBrowser_LaunchChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            if ((Boolean)e.NewValue)
            {
                link.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(Hyperlink_RequestNavigateEvent));
            }
            else
            {
                link.RemoveHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(Hyperlink_RequestNavigateEvent));
            }
        }

        /// <summary>
        /// Marking the event handled stops any other navigation from also acting on the click.
        /// AbsoluteUri requires an absolute URI.
        /// </summary>
        private static void Hyperlink_RequestNavigateEvent(object sender, RequestNavigateEventArgs e)
        {
            UrlNavigator.GoToUrl(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
