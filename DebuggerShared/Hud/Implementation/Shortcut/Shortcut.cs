/*
 * A single shortcut row: the opening reasons it applies to, a description and its key text.
 * Visible raises a change notification only when its value actually changes.
 */
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Shortcut
{
    public class Shortcut : ObservableObject
    {
        private bool _visible;

        /// <summary>
        /// A combination of flags. The view model keeps the row only when this contains every flag
        /// of the current reason.
        /// </summary>
        public OpeningReason ReasonToOpen { get; private set; }

        public Shortcut(OpeningReason reasonToOpen, string behavior, string key)
        {
            ReasonToOpen = reasonToOpen;
            Behavior = behavior;
            Key = key;
        }

        public string Key { get; set; }
        public string Behavior { get; private set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value == _visible) return;
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }
    }
}
