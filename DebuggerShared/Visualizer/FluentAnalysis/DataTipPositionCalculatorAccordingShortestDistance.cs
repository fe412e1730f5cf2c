/*
 * Works out where a data-tip window should appear beside a selected fluent (LINQ) part, and moves
 * an already placed window off the query text. TryCalculateDataTipPositionForNode finds the part's
 * text view and measures, in screen pixels, the bottom-right corner of the text from the node to
 * the end of the query. It then puts the window under the whole query or to the right of it.
 * TryFixWindowPossitionIfNeeded later checks whether the window's top-left lies inside the query's
 * area and tries moving the window below, to the right of, then above the code, in that order.
 * Both public methods return false when the part or the view cannot be resolved. Offsets scale
 * with the view's zoom level.
 */
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    [Export(typeof(IDataTipPositionCalculator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DataTipPositionCalculatorAccordingShortestDistance : IDataTipPositionCalculator
    {
        /// <summary>
        /// Supplies SelectedInvocationParts, which both public methods search. It is set only in
        /// the constructor.
        /// </summary>
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public DataTipPositionCalculatorAccordingShortestDistance(IFluentPartState fluentPartState)
        {
            // Any exception is logged without showing UI and is not rethrown, so construction
            // still completes.
            try
            {
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public float Order { get { return 10; } }

        /// <summary>
        /// Returns false, with a default point, when the node is not a selected part or its file
        /// has no open WPF view. Otherwise it always returns true with a screen-space top-left for
        /// the window.
        /// </summary>
        public bool TryCalculateDataTipPositionForNode(Microsoft.CodeAnalysis.SyntaxNode syntaxNode, Point lineLeftPositionInWindowCoordinates, out Point windowTopLeftInWindowCoordinates)
        {
            // The out value must be assigned before the early returns below.
            windowTopLeftInWindowCoordinates = default(Point);
            FluentPart partBySyntaxNode = this.GetPartBySyntaxNode(syntaxNode);
            if (partBySyntaxNode == null)
            {
                return false;
            }

            IWpfTextView wpfTextView = this.GetWpfTextView(syntaxNode);
            if (wpfTextView == null)
            {
                return false;
            }

            // The span runs from the end of this node to the end of the query. Example: the node
            // ends at 120 and the query at 180, giving Span(120, 60). For the last part of a query
            // the length is 0.
            Microsoft.VisualStudio.Text.SnapshotSpan lineSnapshotSpan = new Microsoft.VisualStudio.Text.SnapshotSpan(wpfTextView.TextSnapshot, new Microsoft.VisualStudio.Text.Span(syntaxNode.Span.End, partBySyntaxNode.OriginalLinqQuery.Span.End - syntaxNode.Span.End));
            // Seeding with the line-left point means the maxima can only grow from it. If no view
            // line intersects the span, the bottom-right equals that point and both distances
            // below are 0.
            double bottomRightXCodePosition = lineLeftPositionInWindowCoordinates.X;
            double bottomRightYCodePosition = lineLeftPositionInWindowCoordinates.Y;
            foreach (var line in wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(lineSnapshotSpan))
            {
                // Line coordinates are in text-view space. Subtracting the viewport origin gives
                // visual-element coordinates, which PointToScreen then turns into screen pixels.
                double x = line.Right - wpfTextView.ViewportLeft;
                double y = line.Bottom - wpfTextView.ViewportTop;
                var codePoint = new Point(x, y);
                var codePhysicalPoint = wpfTextView.VisualElement.PointToScreen(codePoint);
                // Taking the maximum over every intersecting line gives the bounding right edge
                // and bottom edge of the remaining query text.
                bottomRightXCodePosition = Math.Max(codePhysicalPoint.X, bottomRightXCodePosition);
                bottomRightYCodePosition = Math.Max(codePhysicalPoint.Y, bottomRightYCodePosition);
            }

            var bottomRightPosition = new Point(bottomRightXCodePosition, bottomRightYCodePosition);
            double fromLeftLineToRight = bottomRightPosition.X - lineLeftPositionInWindowCoordinates.X;
            double fromLeftLineToButtom = Math.Abs(bottomRightPosition.Y - lineLeftPositionInWindowCoordinates.Y);

            // ZoomLevel is a percentage: 100 gives factor 1.0 and a 30 px offset, 150 gives 1.5
            // and 45 px.
            double factorByZoomLevel = wpfTextView.ZoomLevel / 100.0;
            double offsetFromVisualFluentPart = 30 * factorByZoomLevel;

            // This is the screen position of the viewport's bottom-right corner. Requiring the
            // query's bottom to be above it keeps the under-query placement from starting below
            // the visible text.
            var bottomRightPositionInPhysicalCoordinatesOfLinqQuery = wpfTextView.VisualElement.PointToScreen(new Point(wpfTextView.ViewportWidth, wpfTextView.ViewportHeight));
            // All three must hold for the under-query placement: at least 300 px from the query
            // bottom to the view bottom, the query bottom inside the viewport, and a query that is
            // much wider than it is tall.
            if (this.CanBeBellowLinqExpression(wpfTextView, bottomRightPosition)
                && bottomRightPosition.Y < bottomRightPositionInPhysicalCoordinatesOfLinqQuery.Y
                && ShowWindowUnderEntireQuery(fromLeftLineToButtom, fromLeftLineToRight))
            {
                windowTopLeftInWindowCoordinates = GetPositionUnderEntireQuery(lineLeftPositionInWindowCoordinates, bottomRightPosition, factorByZoomLevel);
                return true;
            }

            // Fallback placement: right of the query's rightmost point plus the zoomed offset,
            // vertically centred on the node's line.
            var windowLeft = bottomRightPosition.X + offsetFromVisualFluentPart;
            // This is half the height of the first intersecting line. When there is no line,
            // FirstOrDefault yields 0 and the top stays at the line's Y.
            double halfOfTextHeight = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(lineSnapshotSpan).Select(l => l.Height).FirstOrDefault()
                / 2;
            windowTopLeftInWindowCoordinates = new Point(windowLeft, lineLeftPositionInWindowCoordinates.Y - halfOfTextHeight);
            return true;
        }

        private FluentPart GetPartBySyntaxNode(Microsoft.CodeAnalysis.SyntaxNode syntaxNode)
        {
            // Matches by reference on the visualization target's syntax node. It returns null when
            // no selected part matches.
            return this._fluentPartState.SelectedInvocationParts.FirstOrDefault((p) => p.InvocationNameAndParametersVisualizationTarget.SyntaxNodeOrToken.AsNode() == syntaxNode);
        }

        private IWpfTextView GetWpfTextView(Microsoft.CodeAnalysis.SyntaxNode syntaxNode)
        {
            // Returns null when the node's file is not open in an editor, which makes both public
            // methods return false.
            var textView = DebuggerShared.Extension_Methods.IVsTextViewExtensions
                .FromOpenDocumentByFullFilePath(syntaxNode.SyntaxTree.FilePath);
            if (textView == null)
            {
                return null;
            }

            IWpfTextView wpfTextView =
                DebuggerShared.Services.VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(textView);
            return wpfTextView;
        }

        /// <summary>
        /// True when the width exceeds the height by more than 200 px. Example: height 60 and width
        /// 300 give 260 &lt; 300, so true. Width 250 gives false.
        /// </summary>
        private static bool ShowWindowUnderEntireQuery(double fromLeftLineToButtom, double fromLeftLineToRight)
        {
            int size = 200;
            return fromLeftLineToButtom + size < fromLeftLineToRight;
        }

        /// <summary>
        /// Left-aligned with the node's line and placed 20 px times the zoom factor below the
        /// query's bottom. Example: at zoom 100 that is bottom + 20.
        /// </summary>
        private static Point GetPositionUnderEntireQuery(Point lineLeftPositionInWindowCoordinates, Point buttomRightPosition, double factorByZoomLevel)
        {
            double markingTermsOffset = 20 * factorByZoomLevel;
            return new Point(lineLeftPositionInWindowCoordinates.X, buttomRightPosition.Y + markingTermsOffset);
        }

        /// <summary>
        /// The point built below is the viewport's width and height, that is, its bottom-right in
        /// visual-element coordinates. Placing the window under the query needs at least 300 screen
        /// px between that corner and the query bottom.
        /// </summary>
        private bool CanBeBellowLinqExpression(IWpfTextView wpfTextView, Point buttomRightPositionInPhysicalCoordinatesOfLinqQuery)
        {
            var bottomRightPositionInCodeView =
                new Point(wpfTextView.ViewportRight - wpfTextView.ViewportLeft, wpfTextView.ViewportBottom - wpfTextView.ViewportTop);
            var buttomRightPositionInPhysicalCoordinatesOfCode = wpfTextView.VisualElement.PointToScreen(bottomRightPositionInCodeView);
            double fromCodeViewToLinqExpression = buttomRightPositionInPhysicalCoordinatesOfCode.Y - buttomRightPositionInPhysicalCoordinatesOfLinqQuery.Y;
            return fromCodeViewToLinqExpression >= 300;
        }

        /// <summary>
        /// Returns true only when it changed the window's Top or Left. It returns false when the
        /// window does not overlap the code or no move fits on the screen.
        /// </summary>
        public bool TryFixWindowPossitionIfNeeded(Microsoft.CodeAnalysis.SyntaxNode syntaxNode, Hud.PartDataTip.PartDataTipWindow windowToShow)
        {
            FluentPart partBySyntaxNode = this.GetPartBySyntaxNode(syntaxNode);
            if (partBySyntaxNode == null)
            {
                return false;
            }

            IWpfTextView wpfTextView = this.GetWpfTextView(syntaxNode);
            if (wpfTextView == null)
            {
                return false;
            }

            double factorByZoomLevel = wpfTextView.ZoomLevel / 100.0;
            double offsetFromVisualFluentPart = 30 * factorByZoomLevel;
            // Unlike the calculation above, this span covers the whole query, from its start to
            // its end.
            var lineSnapshotSpan = new Microsoft.VisualStudio.Text.SnapshotSpan(wpfTextView.TextSnapshot,
                new Microsoft.VisualStudio.Text.Span(
                    partBySyntaxNode.OriginalLinqQuery.Span.Start,
                    partBySyntaxNode.OriginalLinqQuery.Span.End - partBySyntaxNode.OriginalLinqQuery.Span.Start));
            // When no part of the query is on a visible line there is nothing to avoid.
            if (!wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(lineSnapshotSpan).Any())
            {
                return false;
            }

            // Window Left and Top are WPF units. They are converted to physical pixels so they can
            // be compared with the PointToScreen results.
            Point windowTopLeftPositionInPhysicalCoordinates =
                DebuggerShared.Helpers.WpfUtils.ConvertFromWpfToPhysicalCoordinate(new Point(windowToShow.Left,
                    windowToShow.Top));
            Point codeRightButtomPosition;
            if (!this.GetCodeRightButtomPosition(partBySyntaxNode, wpfTextView,
                windowTopLeftPositionInPhysicalCoordinates, out codeRightButtomPosition))
            {
                return false;
            }

            // Acts only when the window's top-left is above and to the left of the code's
            // bottom-right, meaning the window starts inside the query's area.
            if (windowTopLeftPositionInPhysicalCoordinates.Y < codeRightButtomPosition.Y
                && windowTopLeftPositionInPhysicalCoordinates.X < codeRightButtomPosition.X)
            {
                Point windowRightButtomPositionInPhysicalCoordinates = DebuggerShared.Helpers.WpfUtils
                    .ConvertFromWpfToPhysicalCoordinate(new Point(
                        windowToShow.Left + windowToShow.Width,
                        windowToShow.Top + windowToShow.Height));
                Size windowRectInPhysicalCoordinates = new Size(
                    windowRightButtomPositionInPhysicalCoordinates.X - windowTopLeftPositionInPhysicalCoordinates.X,
                    windowRightButtomPositionInPhysicalCoordinates.Y - windowTopLeftPositionInPhysicalCoordinates.Y);
                // Uses the monitor containing the code's bottom-right point. The casts to int
                // truncate the coordinates.
                var screenHeight = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)codeRightButtomPosition.X, (int)codeRightButtomPosition.Y)); 
                // Checks whether the window fits below the code. Example: screen bottom 1080, code
                // bottom 700 and offset 30 leave 350 px, so any height under 350 fits.
                if (windowRectInPhysicalCoordinates.Height <
                    screenHeight.Bounds.Bottom - codeRightButtomPosition.Y - offsetFromVisualFluentPart)
                {
                    Point newTopLeftPositionInPhysicalCoordinates =
                        DebuggerShared.Helpers.WpfUtils.ConvertFromPhysicalToWpfCoordinate(new Point(codeRightButtomPosition.X, codeRightButtomPosition.Y + offsetFromVisualFluentPart));
                    // Only Top is assigned here, so the window keeps its current Left.
                    windowToShow.Top = newTopLeftPositionInPhysicalCoordinates.Y;
                    return true;
                }

                if (this.TryMoveWindowToTheLeftOfTheCode(partBySyntaxNode, wpfTextView, windowToShow,
                    windowRectInPhysicalCoordinates, offsetFromVisualFluentPart, codeRightButtomPosition))
                {
                    return true;
                }

                if (this.TryMoveWindowAboveTheCode(partBySyntaxNode, wpfTextView, windowToShow,
                    windowRectInPhysicalCoordinates, offsetFromVisualFluentPart))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Computes the bounding bottom-right of the query lines whose screen bottom is at or below
        /// the window's top. It returns false only when no query line is visible. When lines are
        /// visible but none qualifies, it returns true with (0, 0).
        /// </summary>
        public bool GetCodeRightButtomPosition(FluentPart partBySyntaxNode, IWpfTextView wpfTextView,
            Point windowTopLeftPositionInPhysicalCoordinates, out Point codeRightButtomPosition)
        {
            codeRightButtomPosition = default(Point);
            Microsoft.VisualStudio.Text.SnapshotSpan lineSnapshotSpan = new Microsoft.VisualStudio.Text.SnapshotSpan(wpfTextView.TextSnapshot, new Microsoft.VisualStudio.Text.Span(partBySyntaxNode.OriginalLinqQuery.Span.Start, partBySyntaxNode.OriginalLinqQuery.Span.End - partBySyntaxNode.OriginalLinqQuery.Span.Start));

            var textViewLines = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(lineSnapshotSpan);
            if (!textViewLines.Any())
            {
                return false;
            }

            double bottomRightXCodePosition = 0;
            double bottomRightYCodePosition = 0;
            // The first qualifying line seeds both values, so the maxima do not start from 0.
            // Screen coordinates can be negative on some monitor layouts.
            bool isFirst = true;
            foreach (var line in textViewLines)
            {
                double x = line.Right - wpfTextView.ViewportLeft;
                double y = line.Bottom - wpfTextView.ViewportTop;
                var codePoint = new Point(x, y);
                var codePhysicalPoint = wpfTextView.VisualElement.PointToScreen(codePoint);
                // Lines that end above the window's top are skipped, so only the part of the query
                // the window can cover counts.
                if (windowTopLeftPositionInPhysicalCoordinates.Y <= codePhysicalPoint.Y)
                {
                    if (isFirst)
                    {
                        bottomRightXCodePosition = codePhysicalPoint.X;
                        bottomRightYCodePosition = codePhysicalPoint.Y;
                        isFirst = false;
                    }
                    else
                    {
                        bottomRightXCodePosition = Math.Max(codePhysicalPoint.X, bottomRightXCodePosition);
                        bottomRightYCodePosition = Math.Max(codePhysicalPoint.Y, bottomRightYCodePosition);
                    }
                }
            }

            codeRightButtomPosition = new Point(bottomRightXCodePosition, bottomRightYCodePosition);
            return true;
        }

        /// <summary>
        /// Places the window right of the code when its width fits between the code's right edge
        /// plus the offset and the screen's right edge. Only Left is changed.
        /// </summary>
        private bool TryMoveWindowToTheLeftOfTheCode(FluentPart partBySyntaxNode, IWpfTextView wpfTextView, Hud.PartDataTip.PartDataTipWindow windowToShow,
            Size windowRectInPhysicalCoordinates, double offsetFromVisualFluentPart, Point codeRightButtomPosition)
        {
            var screenHeight = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)codeRightButtomPosition.X, (int)codeRightButtomPosition.Y));
            if (windowRectInPhysicalCoordinates.Width <
                screenHeight.Bounds.Right - codeRightButtomPosition.X - offsetFromVisualFluentPart)
            {
                Point newTopLeftPositionInPhysicalCoordinates =
                    DebuggerShared.Helpers.WpfUtils.ConvertFromPhysicalToWpfCoordinate(new Point(codeRightButtomPosition.X + offsetFromVisualFluentPart, codeRightButtomPosition.Y));
                windowToShow.Left = newTopLeftPositionInPhysicalCoordinates.X;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Places the window above the query's first visible line when its height plus the offset
        /// fits between that line's top and the screen's top.
        /// </summary>
        private bool TryMoveWindowAboveTheCode(FluentPart partBySyntaxNode, IWpfTextView wpfTextView, Hud.PartDataTip.PartDataTipWindow windowToShow,
            Size windowRectInPhysicalCoordinates, double offsetFromVisualFluentPart)
        {
            Microsoft.VisualStudio.Text.SnapshotSpan lineSnapshotSpan = new Microsoft.VisualStudio.Text.SnapshotSpan(wpfTextView.TextSnapshot, new Microsoft.VisualStudio.Text.Span(partBySyntaxNode.OriginalLinqQuery.Span.Start, partBySyntaxNode.OriginalLinqQuery.Span.End - partBySyntaxNode.OriginalLinqQuery.Span.Start));

            var textViewLines = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(lineSnapshotSpan);
            // The caller has already checked that this same span intersects visible lines, so
            // First has an element.
            var topPosition = textViewLines.First();
            double x = topPosition.Right - wpfTextView.ViewportLeft;
            double y = topPosition.Top - wpfTextView.ViewportTop;
            var codePoint = new Point(x, y);
            var topRightCodePosition = wpfTextView.VisualElement.PointToScreen(codePoint);
            var screenHeight = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)topRightCodePosition.X, (int)topRightCodePosition.Y));
            if (windowRectInPhysicalCoordinates.Height <
                topRightCodePosition.Y - screenHeight.Bounds.Top - offsetFromVisualFluentPart)
            {
                // The new top is the line's top minus the window's height minus the offset, so the
                // window's bottom ends one offset above the code.
                Point newTopLeftPositionInPhysicalCoordinates =
                    DebuggerShared.Helpers.WpfUtils.ConvertFromPhysicalToWpfCoordinate(new Point(topRightCodePosition.X, topRightCodePosition.Y - windowRectInPhysicalCoordinates.Height - offsetFromVisualFluentPart));
                windowToShow.Top = newTopLeftPositionInPhysicalCoordinates.Y;
                return true;
            }

            return false;
        }
    }
}
