// Stand-in for the WPFSearchBox control library (namespace UIControls), which NuGet does not serve.
// Holds the member the project uses: SearchTextBox, a text box that raises the routed Search event
// when its text changes (instant search) and when Enter is pressed.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UIControls
{
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent =
            EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            RaiseSearchEvent();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                RaiseSearchEvent();
            base.OnKeyDown(e);
        }

        private void RaiseSearchEvent()
        {
            RaiseEvent(new RoutedEventArgs(SearchEvent, this));
        }
    }
}
