using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>
    /// Holds the two end points of a connector line for binding. Every setter raises a change
    /// notification, even when the value is the same.
    /// </summary>
    public class LineConnectorViewModel : ObservableObject {
        private bool _isVisible;
        private double _lineBeginX;
        private double _lineBeginY;
        private double _lineEndX;
        private double _lineEndY;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Sets only the start point. The end point stays at (0, 0) until it is assigned.
        /// </summary>
        public LineConnectorViewModel(double lineBeginX, double lineBeginY)
        {
            LineBeginX = lineBeginX;
            LineBeginY = lineBeginY;
        }

        public double LineBeginX
        {
            get { return _lineBeginX; }
            set { _lineBeginX = value; RaisePropertyChanged("LineBeginX"); }
        }

        public double LineBeginY
        {
            get { return _lineBeginY; }
            set { _lineBeginY = value; RaisePropertyChanged("LineBeginY"); }
        }

        public double LineEndX
        {
            get { return _lineEndX; }
            set { _lineEndX = value; RaisePropertyChanged("LineEndX");}
        }

        public double LineEndY
        {
            get { return _lineEndY; }
            set { _lineEndY = value; RaisePropertyChanged("LineEndY"); }
        }
    }
}
