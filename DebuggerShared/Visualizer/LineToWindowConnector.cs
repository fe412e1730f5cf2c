/*
 * Keeps the free end of a WPF Line pointing at whichever left corner of a window is nearer to the
 * line's origin. The constructor merges the window's LocationChanged and SizeChanged events with
 * the text view's LayoutChanged and ZoomLevelChanged events into one stream. That stream is
 * sampled every 40 ms and delivered on the dispatcher, where it calls UpdateLine; UpdateLine also
 * runs once at the end of construction. Closing the window ends the subscription and collapses the
 * end point, and Dispose detaches everything.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Shapes;

using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Visualizer
{
    public class LineToWindowConnector : IDisposable
    {
        private readonly Line _line;
        private readonly Window _window;
        /// <summary>
        /// Offsets added to the end point so it lands inside the window rather than exactly on its
        /// corner.
        /// </summary>
        private readonly int _windowOffsetX;
        private readonly int _windowOffsetY;
        /// <summary>
        /// Subscription to the merged event stream; disposing it detaches all four event handlers.
        /// </summary>
        private readonly IDisposable _updateLineToken;
        private bool _disposing;
        private bool _disposed;

        private bool DisposeOrDisposing => _disposing || _disposed;

        public LineToWindowConnector(IWpfTextView wpfTextView, Line line, Window window, int windowOffsetX = 25, int windowOffsetY = 15)
        {
            _line = line;
            _window = window;
            _windowOffsetX = windowOffsetX;
            _windowOffsetY = windowOffsetY;
            
            // Each typed stream is mapped to EventPattern<object> so that Merge sees one element
            // type. Sample passes at most the latest event per 40 ms. ObserveOnDispatcher uses the
            // dispatcher of the thread that subscribes, so construct this on the UI thread.
            _updateLineToken = Observable.FromEventPattern(h => _window.LocationChanged += h, h => _window.LocationChanged -= h)
                        .Merge(Observable.FromEventPattern<SizeChangedEventHandler,SizeChangedEventArgs>(h => _window.SizeChanged += h, h => _window.SizeChanged -= h).Select(p => new EventPattern<object>(p.Sender, p.EventArgs)))
                        .Merge(Observable.FromEventPattern<TextViewLayoutChangedEventArgs>(h => wpfTextView.LayoutChanged += h, h => wpfTextView.LayoutChanged -= h).Select(p => new EventPattern<object>(p.Sender, p.EventArgs)))
                        .Merge(Observable.FromEventPattern<ZoomLevelChangedEventArgs>(h => wpfTextView.ZoomLevelChanged += h, h => wpfTextView.ZoomLevelChanged -= h).Select(p => new EventPattern<object>(p.Sender, p.EventArgs)))
                        .Sample(TimeSpan.FromMilliseconds(40))
                        .ObserveOnDispatcher()
                        .Subscribe(a => UpdateLine());
            _window.Closed += WindowClosed;
            UpdateLine();
        }

        private void UpdateLine()
        {
            // A sampled callback may still arrive during or after Dispose; it is ignored.
            if (DisposeOrDisposing)
            {
                return;
            }
            if (_line == null || _window == null)
            {
                return;
            }
            // if the visual is not connected to a presentation source then
            // CompositionTarget.TransformToVisual will throw an exception.
            if (PresentationSource.FromVisual(_line) == null)
            {
                return;
            }

            // Screen coordinates of the line's origin and of the window's top-left and bottom-left
            // corners. Window.Height is used as the bottom offset.
            var linePos = _line.PointToScreen(new Point(0, 0));
            var windowPos = _window.PointToScreen(new Point(0, 0));
            var windowBottomLine = _window.PointToScreen(new Point(0, _window.Height));

            // Example: line origin (100,500), window top-left (300,100), bottom-left (300,400).
            // Top distance ≈447 and bottom distance ≈224, so the bottom corner is chosen and the
            // end goes 25 right and 15 up from it.
            if (IsLenthToBottomWindowIsLessThanToTopWindow(linePos, windowPos, windowBottomLine))
            {
                var screenPointForTransform = _line.PointFromScreen(windowBottomLine);
                _line.X2 = screenPointForTransform.X + _windowOffsetX;
                _line.Y2 = screenPointForTransform.Y - _windowOffsetY;
            }
            else
            {
                var screenPointForTransform = _line.PointFromScreen(windowPos);
                _line.X2 = screenPointForTransform.X + _windowOffsetX;
                _line.Y2 = screenPointForTransform.Y + _windowOffsetY;
            }
        }

        /// <summary>
        /// Compares Euclidean distances. A tie chooses the top corner.
        /// </summary>
        private static bool IsLenthToBottomWindowIsLessThanToTopWindow(Point startPosition, Point topLeftPosition,
            Point bottomLeftPosition)
        {
            var lenthOfTopWindow =
                Math.Sqrt(Math.Pow(topLeftPosition.X - startPosition.X, 2) +
                          Math.Pow(topLeftPosition.Y - startPosition.Y, 2));
                var lenthOfBottomWindow = Math.Sqrt(Math.Pow(bottomLeftPosition.X - startPosition.X, 2) +
                                                    Math.Pow(bottomLeftPosition.Y - startPosition.Y, 2));
            return lenthOfBottomWindow < lenthOfTopWindow;
        }

        private void WindowClosed(object sender, System.EventArgs e)
        {
            _updateLineToken?.Dispose();
            // The end point collapses onto the line's local origin, so the connector no longer
            // reaches toward the closed window.
            _line.X2 = 0;
            _line.Y2 = 0;
        }

        public void Dispose()
        {
            // The flags are set before detaching, so a callback that runs meanwhile returns early.
            _disposing = true;
            try
            {
                _window.Closed -= WindowClosed;
                _updateLineToken?.Dispose();
            }
            finally
            {
                _disposing = false;
                _disposed = true;
            }
        }
    }
}
