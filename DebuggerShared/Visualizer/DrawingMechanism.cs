/*
 * Places a WPF element as an adornment at a 1-based line and column in a Visual Studio text editor
 * view, and keeps it there as the editor changes. Draw checks that the last active code view shows
 * the requested document. It then builds a private DrawData that holds the view, the one-character
 * anchor span, the adornment layer and a scroll-event wrapper. It subscribes to layout, scroll and
 * document-window events, starts the optional line transformation, and positions the element.
 * Layout changes re-add the element once it has lost its parent. A new document window for the
 * same path rebinds DrawData to that window's view, while a window for any other path raises
 * ViewedDocumentChanged. Clear and Dispose unsubscribe, remove the adornment and clear the
 * transformation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer
{
    using DebuggerShared.Visualizer.Services.LineTransformation;
    using Hud;

    public sealed class DrawingMechanism : IDisposable
    {
        #region fields
        /// <summary>
        /// Passed to GetAdornmentLayer on every view bind; if no layer with this name exists,
        /// DrawData.ChangeView throws InvalidOperationException.
        /// </summary>
        private readonly string _layerName;
        /// <summary>
        /// Other controls that OverlappingCorrector checks against, so the drawn element is shifted
        /// when it would overlap one of them.
        /// </summary>
        private readonly IEnumerable<FrameworkElement> _openedPinnedControls;
        /// <summary>
        /// Null when nothing is drawn; set by DrawImplementation and reset to null by
        /// ClearImplementation.
        /// </summary>
        private DrawData _drawData;

        /// <summary>
        /// Null when built through the two-argument constructor; every transformation step checks
        /// for that and does nothing.
        /// </summary>
        private readonly LineTransformation _lineTransformation;
        #endregion
        #region ctors

        public DrawingMechanism(string layerName, IEnumerable<FrameworkElement> openedPinnedControls)
        {
            _layerName = layerName;
            _openedPinnedControls = openedPinnedControls;
        }


        public DrawingMechanism(string layerName, LineTransformation lineTransformation, IEnumerable<FrameworkElement> elements)
            : this(layerName, elements)
        {
            _lineTransformation = lineTransformation;
        }
        #endregion
        #region properties

        /// <summary>
        /// Only the public Draw and Clear change this flag; Dispose leaves it as it is.
        /// </summary>
        public bool Drawn { get; set; }
        #endregion

        #region public methods

        /// <summary>
        /// Both events start with an empty handler, so raising them never needs a null check.
        /// </summary>
        public event EventHandler ScrollChanged = (a, b) => { };

        public event EventHandler<EventArgs<string>> ViewedDocumentChanged = (a, b) => { };

        public void Dispose()
        {
            // A DrawData can hold a TextViewEvents while DrawView is null, when the view existed
            // but the anchor position was not found in it. ClearImplementation only disposes the
            // events when a view is bound, so that case is handled here.
            if (_drawData != null && _drawData.CurrentViewEvents != null && _drawData.DrawView == null)
            {
                _drawData.CurrentViewEvents.Dispose();
            }

            ClearImplementation();
        }


        private void ClearImplementation()
        {
            // Removing a handler that was never added is allowed for C# events, so this is
            // harmless before any Draw.
            VisualStudioEvents.DocumentWindowCreated -= VisualStudioEvents_DocumentWindowCreated;
            // Handlers were attached only when a view was bound, so they are detached only under
            // the same condition.
            if (_drawData != null && _drawData.Layer != null && _drawData.DrawView != null)
            {
                _drawData.Layer.RemoveAdornment(_drawData.Element);
                _drawData.CurrentViewEvents.OnScrolled -= CurrentViewEvents_Scrolled;
                _drawData.CurrentViewEvents.Dispose();
                _drawData.DrawView.LayoutChanged -= DrawView_LayoutChanged;
            }

            _drawData = null;

            if (_lineTransformation != null)
            {
                _lineTransformation.ClearTransformation();
            }
        }

        private void DrawImplementation(FrameworkElement element, DebuggerPosition columnLine, string documentFullPath)
        {
            // Any earlier drawing is removed and its handlers detached before the new one is set
            // up, so one instance holds at most one drawing.
            ClearImplementation();
            if (_drawData != null)
            {
                throw new InvalidOperationException("This drawing mechanism has already drawn on a layer. The previous drawing must be cleared before drawing.");
            }

            // Null when the last active code view shows another file. The element then stays
            // unplaced until a window for this document is created.
            IVsTextView view = GetViewToDrawOn(documentFullPath);
            _drawData = new DrawData(_layerName, element, columnLine, view, documentFullPath);

            if (_drawData.DrawView != null)
            {
                _drawData.DrawView.LayoutChanged += DrawView_LayoutChanged;
                _drawData.CurrentViewEvents.OnScrolled += CurrentViewEvents_Scrolled;
            }

            // Subscribed even without a view, so a window opened later for this document can bind
            // the drawing.
            VisualStudioEvents.DocumentWindowCreated += VisualStudioEvents_DocumentWindowCreated;
            StartLineTranformationIfApplicable();
            // Redraw does nothing while DrawView is null.
            Redraw(_drawData.Element);
        }

        private static IVsTextView GetViewToDrawOn(string documentFullPath)
        {
            IVsTextView view = VisualStudioServices.VsTextManager.GetLastActiveCodeView();
            // Paths are compared case-insensitively. A null view is returned as null anyway.
            if (view != null && !view.GetFullPath().Equals(documentFullPath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return view;
        }

        private void StartLineTranformationIfApplicable()
        {
            if (_lineTransformation != null)
            {
                // The element must implement ILineTransformSourceObject whenever a transformation
                // was supplied, or this cast throws. DrawView may be null here.
                _lineTransformation.StartTransform(_drawData.DrawView, _drawData.ColumnLine.Line, (ILineTransformSourceObject)_drawData.Element);
            }
        }

        private static bool TryGetSpan1Based(IWpfTextView wpfTextView, DebuggerPosition posOneBased, out SnapshotSpan span)
        {
            span = new SnapshotSpan();
            bool isLastLine = (posOneBased.Line == wpfTextView.TextSnapshot.LineCount);
            var posZeroBased = new DebuggerPosition(posOneBased.Line - 1, posOneBased.Column - 1);
            int lineIndex = posZeroBased.Line - (isLastLine ? 1 : 0);
            if (lineIndex >= wpfTextView.TextSnapshot.LineCount)
            {
                return false;
            }
            var lineSnapshot = wpfTextView.TextSnapshot.GetLineFromLineNumber(lineIndex);
            int columnIndex = posZeroBased.Column;
            // A column equal to the line length is accepted, which anchors at the end of the line;
            // any larger column fails.
            if (columnIndex > lineSnapshot.Length)
            {
                return false;
            }
            SnapshotPoint correctColumnZeroBasedPosition = lineSnapshot.Start.Add(columnIndex);
            span = new SnapshotSpan(correctColumnZeroBasedPosition, 1);
            return true;
        }

        #endregion

        private static void OnAdornmentRemoved(object tag, UIElement element)
        {

        }
        private void DrawView_LayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            try
            {
                // The element is only re-added when it has no parent, that is, when no layer
                // currently hosts it.
                if (_drawData == null || _drawData.Element.Parent != null)
                {
                    return;
                }
                IWpfTextView view = sender as IWpfTextView;
                if (view != null)
                {
                    // Rebinding recomputes the anchor span against the view's current snapshot, so
                    // edits above the line are taken into account.
                    _drawData.ChangeView(view);
                }
                Redraw(_drawData.Element);
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than let out of the editor's event handler.
                ErrorNotificationLogger.LogException(ex);
            }
        }


        private void Redraw(FrameworkElement currentElement)
        {
            if (_drawData != null && _drawData.DrawView != null)
            {
                // GetMarkerGeometry returns null when the span is not among the formatted lines,
                // and then nothing is added.
                Geometry geometry = _drawData.DrawView.TextViewLines.GetMarkerGeometry(_drawData.AnchorSpan);
                if (geometry != null)
                {
                    Rect bounds = geometry.Bounds;
                    Canvas.SetTop(currentElement, bounds.Top);
                    Canvas.SetLeft(currentElement, bounds.Left);
                    // The element is first placed at the anchor's top-left so the corrector starts
                    // from that position. The corrected point then replaces it.
                    var correctedTopLeft = OverlappingCorrector.CorrectPositionWhenOverlapping(_openedPinnedControls, currentElement);
                    Canvas.SetTop(currentElement, correctedTopLeft.Y);
                    Canvas.SetLeft(currentElement, correctedTopLeft.X);
                    // The adornment is viewport-relative, so scrolling does not move it; listeners
                    // learn of scrolling through ScrollChanged.
                    _drawData.Layer.AddAdornment(AdornmentPositioningBehavior.ViewportRelative, _drawData.AnchorSpan, null, currentElement,
                        OnAdornmentRemoved);

                }
            }
        }


        private void CurrentViewEvents_Scrolled(object sender, TextViewScrollEventArgs e)
        {
            // Scrolls are forwarded only while a drawing exists.
            if (_drawData == null)
            {
                return;
            }
            OnScrollChanged();
        }


        private void VisualStudioEvents_DocumentWindowCreated(object sender, DocumentWindowArgs e)
        {
            IVsTextView vsTextView = e.Frame.SafeGetTextView();
            if (vsTextView != null)
            {
                string fullPath = vsTextView.GetFullPath();
                // Only a window showing the drawn document, compared case-insensitively, rebinds
                // the drawing.
                if (_drawData != null && string.Equals(_drawData.ViewFullPath, fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    if (_drawData.DrawView != null)
                    {
                        // The old view's handlers are detached before it is replaced.
                        // ChangeView(null) also removes all adornments from its layer.
                        _drawData.DrawView.LayoutChanged -= DrawView_LayoutChanged;
                        _drawData.CurrentViewEvents.OnScrolled -= CurrentViewEvents_Scrolled;
                        _drawData.ChangeView((IWpfTextView)null);
                    }
                    //update current view data
                    _drawData.ChangeView(vsTextView);
                    // DrawView can still be null if the anchor position does not exist in the new
                    // view; then no handlers are attached.
                    if (_drawData.DrawView != null)
                    {
                        _drawData.DrawView.LayoutChanged += DrawView_LayoutChanged;
                        _drawData.CurrentViewEvents.OnScrolled += CurrentViewEvents_Scrolled;
                        StartLineTranformationIfApplicable();
                    }
                }
                else
                {
                    // Reached for another file, or for any window while nothing is drawn;
                    // listeners get that window's path.
                    OnDocumentChanged(fullPath);
                }
            }
        }

        public void Draw(FrameworkElement element, DebuggerPosition columnLine, string documentFullPath)
        {
            DrawImplementation(element, columnLine, documentFullPath);
            // Drawn is set only after drawing succeeds, so an exception leaves the flag unchanged.
            Drawn = true;
        }

        public void Draw(FrameworkElement element, DebuggerPosition columnLine)
        {
            //get the last active view that is draw able within an editor window
            IVsTextView vsTextView = VisualStudioServices.VsTextManager.GetLastActiveCodeView();
            if (vsTextView == null)
            {
                throw new InvalidOperationException("Attempted to draw on the current view, while there is no opened view.");
            }
            // Uses the last active view's own path, so GetViewToDrawOn finds this same view.
            Draw(element, columnLine, vsTextView.GetFullPath());
        }

        public void Clear()
        {
            ClearImplementation();
            Drawn = false;
        }

        #region protected methods

        protected void OnScrollChanged()
        {
            ScrollChanged(this, new System.EventArgs());
        }

        protected void OnDocumentChanged(string fileName)
        {
            EventArgs<string> e = new EventArgs<string>(fileName);
            ViewedDocumentChanged(this, e);
        }
        #endregion

        /// <summary>
        /// Holds everything bound to one drawing: the target position, element, view, anchor span,
        /// layer and scroll wrapper.
        /// </summary>
        private class DrawData
        {
            private readonly string _layerName;

            public DebuggerPosition ColumnLine { get; private set; }

            public DrawData(string layerName, FrameworkElement element, DebuggerPosition columnLine, IVsTextView view, string documentFullPath)
            {
                _layerName = layerName;
                ColumnLine = columnLine;
                Element = element;
                if (view != null)
                {
                    this.ChangeView(view);
                }
                // Always the requested document path, even when no view was bound; document-window
                // matching uses it.
                ViewFullPath = documentFullPath;
            }

            public SnapshotSpan AnchorSpan { get; private set; }
            public IWpfTextView DrawView { get; private set; }
            public FrameworkElement Element { get; private set; }

            public TextViewEvents CurrentViewEvents { get; private set; }
            public IAdornmentLayer Layer { get; private set; }
            public string ViewFullPath { get; private set; }

            /// <summary>
            /// On success, binds the view, its anchor span and its layer. For a null view or a
            /// missing position, it unbinds the view and removes all adornments from the previous
            /// layer, while keeping the Layer reference.
            /// </summary>
            public void ChangeView(IWpfTextView wpfView)
            {
                SnapshotSpan span;
                if (wpfView != null && TryGetSpan1Based(wpfView, this.ColumnLine, out span))
                {

                    this.DrawView = wpfView;
                    this.AnchorSpan = span;
                    this.Layer = this.DrawView.GetAdornmentLayer(_layerName);
                    if (this.Layer == null)
                    {
                        throw new InvalidOperationException("Layer wasn't initialized");
                    }

                }
                else
                {
                    this.DrawView = null;
                    if (this.Layer != null)
                    {
                        this.Layer.RemoveAllAdornments();
                    }
                }
            }

            /// <summary>
            /// The event wrapper is replaced first, disposing the old one. A new wrapper is made
            /// whenever a WPF view exists, even if the anchor lookup then fails.
            /// </summary>
            public void ChangeView(IVsTextView textView)
            {
                var wpfView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(textView);
                ChangeTextViewEvents(wpfView != null ? new TextViewEvents(textView) : null);
                ChangeView(wpfView);
            }


            private void ChangeTextViewEvents(TextViewEvents view)
            {
                if (this.CurrentViewEvents != null)
                {
                    this.CurrentViewEvents.Dispose();
                }
                this.CurrentViewEvents = view;
            }
        }
    }
}
