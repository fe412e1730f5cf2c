/*
 * Holds the base layout state, position, height, visibility and line number, that margin glyph
 * view models share, with a change notification on each setter.
 */
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.ContextActions
{
    public class MarginItemViewModel : ObservableObject
    {
        private int _lineNumberZeroBased;
        private double _top;
        private double _height;
        private bool _isHidden;

        public double Top { get { return _top; } set { _top = value; RaisePropertyChanged("Top"); } }
        public double Height { get { return _height; } set { _height = value; RaisePropertyChanged("Height"); } }
        public bool IsHidden { get { return _isHidden; } set { _isHidden = value; RaisePropertyChanged("IsHidden"); } }
        public int LineNumberOneBased { get { return _lineNumberZeroBased + 1; } set { _lineNumberZeroBased = value - 1; RaisePropertyChanged("LineNumberOneBased"); } }
        internal int LineNumberZeroBased { get { return _lineNumberZeroBased; } }
    }
}
