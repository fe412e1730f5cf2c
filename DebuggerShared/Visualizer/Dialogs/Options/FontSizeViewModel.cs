/*
 * Wraps one font size choice, fixed at construction, and formats it for display by appending the
 * suffix, so 12 becomes "12px".
 */
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public class FontSizeViewModel : ObservableObject
    {
        public const string SUFFIX = "px";

        private readonly int _fontSize;

        public FontSizeViewModel(int fontSize)
        {
            _fontSize = fontSize;
        }

        public int FontSize => _fontSize;

        public string Display => $"{_fontSize}{SUFFIX}";
    }
}
