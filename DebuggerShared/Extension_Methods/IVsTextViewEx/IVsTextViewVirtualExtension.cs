/*
 * Converts between the legacy IVsTextView and the WPF text view it wraps. It maps 1-based
 * line/column positions to client points and back, and reads line heights, content type, file
 * paths and buffer versions. Point coordinates and line heights from the legacy view are divided
 * by the WPF view's zoom percentage. The WPF view comes from the shared
 * VsEditorAdaptersFactoryService and the host from the view's IVsUserData. File paths come from
 * the ITextDocument kept in a buffer's properties.
 */
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.Windows;
using DebuggerShared.Services;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DebuggerShared.Extension_Methods.IVsTextViewEx
{
    /// <summary>
    /// Exported as one shared MEF part, so every importer gets the same instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IVsTextViewVirtualExtension
    {
        /// <summary>
        /// Takes a 1-based position, asks the legacy view for the client point of that line and
        /// column, and returns the point unzoomed; throws for an empty position or a failing
        /// HRESULT.
        /// </summary>
        public Point GetClientPointFromLineColumn1Based(IVsTextView view, DebuggerPosition columnLine)
        {
            if (columnLine.IsEmpty)
            {
                throw new ArgumentException("Cannot get client point for an empty column/line location.", nameof(columnLine));
            }

            var points = new POINT[1];
            var status = view.GetPointOfLineColumn(columnLine.Line - 1, columnLine.Column - 1, points);

            // Only S_OK counts as success; any other status code, even a success code, throws.
            if (status != VSConstants.S_OK)
            {
                throw new Exception("Failed to get the position of a line/column: " + status);
            }

            var point = points[0]; // will be populated by the call.
            // At 150% zoom a point at (300, 45) comes back as (200, 30).
            return new Point(CalculateOriginalValueBeforeZooming(view, point.x), CalculateOriginalValueBeforeZooming(view, point.y));
        }

        public int GetLineHeight(IVsTextView view)
        {
            int lineHeight;
            view.GetLineHeight(out lineHeight);
            // The unzoomed height is truncated to int: 25 pixels at 150% gives 16.67, returned as
            // 16.
            return (int)CalculateOriginalValueBeforeZooming(view, lineHeight);
        }

        public string GetContentType(IVsTextView view)
        {
            return VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(view)
                .TextBuffer.ContentType.DisplayName;
        }

    #region CalculateOriginalValueBeforeZooming

        /// <summary>
        /// Reads the zoom level from the WPF view behind the legacy one and divides by it.
        /// </summary>
        public static double CalculateOriginalValueBeforeZooming(IVsTextView view, double value)
        {
            double zoomLevel =
                VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(view).ZoomLevel;
            return CalculateOriginalValueBeforeZooming(zoomLevel, value);
        }

        public static double CalculateOriginalValueBeforeZooming(double zoomLevelInPrecentage, double value)
        {
            // The zoom is a percentage, so at 100 the value passes through unchanged.
            double zoomLevel = (zoomLevelInPrecentage / 100);

            return value / zoomLevel;
        }
    #endregion

        /// <summary>
        /// Null when the view has no WPF host or no text data model, or when its document buffer
        /// holds no ITextDocument.
        /// </summary>
        public string GetFullPath(IVsTextView view)
        {
            IWpfTextViewHost wpfTextViewHost = GetTextViewHost(view);

            if (wpfTextViewHost != null)
            {
                // Looks on the data model's document buffer, not on the view's own text buffer.
                var doc = this.GetTextDocumentForView(wpfTextViewHost);
                
                if (doc == null)
                    return null;
                
                return doc.FilePath;
            }
            return null;
        }

        /// <summary>
        /// The number of the buffer's current snapshot, which grows as the buffer is edited.
        /// </summary>
        public int GetVersion(IVsTextBuffer vsBuffer)
        {
            var buffer = VisualStudioServices.VsEditorAdaptersFactoryService.GetDocumentBuffer(vsBuffer);
            return buffer.CurrentSnapshot.Version.VersionNumber;
        }


        public string GetFullPath(IVsTextBuffer vsBuffer)
        {
            var buffer = VisualStudioServices.VsEditorAdaptersFactoryService.GetDocumentBuffer(vsBuffer);

            // Null comes back both for a null document buffer and for one without an ITextDocument
            // property.
            var doc = GetDocument(buffer);

            if (doc == null)
                return null;

            return doc.FilePath;

        }

        private ITextDocument GetTextDocumentForView(IWpfTextViewHost viewHost)
        {
            var model = viewHost.TextView.TextDataModel;
            if (model == null)
            {
                return null;
            }
            return GetDocument(model.DocumentBuffer);
        }

        private static ITextDocument GetDocument(ITextBuffer buffer)
        {
            if (buffer == null)
            {
                return null;
            }

            ITextDocument result;
            // The text document is stored as a property keyed by the ITextDocument type; when it
            // is absent, result stays null.
            buffer.Properties.TryGetProperty(typeof(ITextDocument), out result);
            return result;
        }

        /// <summary>
        /// Returns a position with the location start at 1 from a given client point (for example: mouse position.)
        /// </summary>
        public DebuggerPosition? GetLocationFromClientPoint1Based(IVsTextView view, Point wpfClientPoint)
        {
            var wpfView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(view);

            // The client Y is relative to the viewport, so ViewportTop is added to reach the
            // view's own coordinate; a point past the formatted lines finds no line.
            var txLine = wpfView.TextViewLines.GetTextViewLineContainingYCoordinate(wpfClientPoint.Y + wpfView.ViewportTop);
            if (txLine == null)
            {
                return null;
            }

            var wpfControl = GetTextViewHost(view).HostControl;

            if (wpfView.VisualElement == null || wpfControl == null)
            {
                throw new InvalidOperationException(string.Format("Failed to get the visual element of the wpfTextView ({0}) or the textViewHostControl ({1})",
                        wpfView.VisualElement, wpfControl));
            }

            double xOffset = wpfClientPoint.X + view.GetPhysicalLeftColumn();

            var bufferPosition = txLine.GetBufferPositionFromXCoordinate(xOffset);
            // Null when X falls outside the line's text.
            if (bufferPosition == null)
            {
                return null;
            }
            int line, column;
            // The legacy view gives a 0-based line and column; both are raised by one, so the 10th
            // line's 5th character gives 10 and 5.
            view.GetLineAndColumn(bufferPosition.Value.Position, out line, out column);

            return new DebuggerPosition(line + 1, column + 1);
        }

        public static IWpfTextViewHost GetTextViewHost(IVsTextView view)
        {
            object host;

            // Only a view that also implements IVsUserData can give its host; any other view gives
            // null.
            var vsUserData = view as IVsUserData;
            if (vsUserData == null)
            {
                return null;
            }

            var GUID_IWpfTextViewHost = DefGuidList.guidIWpfTextViewHost;
            // The WPF host is kept in the view's user data under guidIWpfTextViewHost, and the
            // result is cast to IWpfTextViewHost directly.
            vsUserData.GetData(ref GUID_IWpfTextViewHost, out host);
            return (IWpfTextViewHost)host;
        }
    }
}
