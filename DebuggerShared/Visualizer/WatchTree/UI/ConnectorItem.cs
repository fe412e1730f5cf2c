/*
 * Immutable description of one connector line in the watch tree: a start and end point plus flags
 * for selection, highlighting and whether each end is drawn. Every value is fixed in the
 * constructor and exposed read-only, and nothing in the class calls OnPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public class ConnectorItem : INotifyPropertyChanged
    {
        private readonly Point _start;
        private readonly Point _end;
        private readonly bool _selected;
        private readonly bool _highlighted;
        private readonly bool _startVisible;
        private readonly bool _endVisible;

        /// <summary>
        /// Both end-visibility flags default to true, so callers pass them only to hide an end of
        /// the line.
        /// </summary>
        public ConnectorItem(Point start, Point end, bool selected, bool highlighted, bool isStartNodeVisible = true, bool isEndNodeVisible = true)
        {
            _start = start;
            _end = end;
            _selected = selected;
            _highlighted = highlighted;
            _startVisible = isStartNodeVisible;
            _endVisible = isEndNodeVisible;
        }

        public Point Start => _start;
        public Point End => _end;
        public bool StartVisible => _startVisible;
        public bool EndVisible => _endVisible;
        public bool Selected => _selected;
        public bool Highlighted => _highlighted;

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
