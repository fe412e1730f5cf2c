/*
 * Converts a WPF client-area point in a Visual Studio text view into a 1-based line and column. It
 * goes from the IVsTextView adapter to its WPF text view, finds the visual line under the point's
 * Y, then the buffer position under its X. The host helper reads the WPF view host from the view's
 * user-data store, and the conversion checks that host's control before mapping X. Each failed
 * lookup throws InvalidOperationException with diagnostic context.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using DebuggerShared.Misc;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Roslyn
{
    public static class RoslynTextViewExtensions
    {
        public static DebuggerPosition GetLocationFromClientPoint1Based(this IVsTextView view, Point wpfClientPoint)
        {
            var wpfTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(view);
            // The point's Y is relative to the viewport, so ViewportTop is added to reach layout
            // coordinates; a point at Y=40 with ViewportTop 600 looks up the line at 640.
            var wpfViewLine = wpfTextView.TextViewLines.GetTextViewLineContainingYCoordinate(wpfClientPoint.Y + wpfTextView.ViewportTop);
            if (wpfViewLine == null)
            {
                // The captions of this view and the currently active view go into the error
                // message, with "UNKNOWN" standing in when either caption is null.
                var lastCaption = (view.GetCaption() ?? "UNKNOWN");
                var activeView = VisualStudioServices.VsTextManager.GetActiveView();
                Guard.Assert(activeView != null, "GetActiveView must not be null");
                var currentCaption = (activeView.GetCaption() ?? "UNKNOWN");
                throw new InvalidOperationException("Failed to find the ITextViewLine using the Y coordinate: " + wpfClientPoint.Y +
                    ". Last active code window: " + lastCaption + ". Active window: " + currentCaption);
            }

            var viewHostControl = view.GetTextViewHost().HostControl;
            if (wpfTextView.VisualElement == null || viewHostControl == null)
            {
                throw new InvalidOperationException(String.Format("Failed to get the visual element of the wpfTextView ({0}) or the textViewHostControl ({1})", wpfTextView.VisualElement, viewHostControl));
            }


            // X is offset by the view's physical left column before the line is asked for a buffer
            // position.
            var xOffset = (wpfClientPoint.X + view.GetPhysicalLeftColumn());
            var caretPosition = wpfViewLine.GetBufferPositionFromXCoordinate(xOffset);

            if (caretPosition == null)
            {
                throw new InvalidOperationException("Failed to find the buffer position from X coordinate: " + xOffset);
            }

            int caretLine;
            int caretColumn;
            // IVsTextView reports a zero-based line and column.
            view.GetLineAndColumn(caretPosition.Value.Position, out caretLine, out caretColumn);

            // Converts to 1-based; a caret at the first character of the third line comes back as
            // (2,0) and is returned as (3,1).
            return new DebuggerPosition(caretLine + 1, caretColumn + 1);
        }

        /// <summary>
        /// Returns null when the view does not implement IVsUserData; otherwise it returns whatever
        /// object is stored under the IWpfTextViewHost GUID, cast to that interface.
        /// </summary>
        public static IWpfTextViewHost GetTextViewHost(this IVsTextView view)
        {
            var viewServices = view as IVsUserData;
            if (viewServices == null)
            {
                return null;
            }
            var guidWpfViewHost = DefGuidList.guidIWpfTextViewHost;
            object viewHostObject;
            viewServices.GetData(ref guidWpfViewHost, out viewHostObject);
            return (IWpfTextViewHost)viewHostObject;
        }
    }


}
