/*
 * Lists the line markers that lie in a span of a text view's buffer. It gets the buffer from the
 * view, asks it for an enumerator over markers of every type in the span, and drains that
 * enumerator into a list. If either call returns a failed HRESULT, the method returns an empty
 * sequence and throws nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Visualizer
{
    public static class TextMarkerExtensions
    {
        /// <summary>
        /// The markers of every type in the view's buffer that lie in the span.
        /// </summary>
        public static IEnumerable<IVsTextLineMarker> GetTextMarkers(this IVsTextView view, TextSpan span)
        {
            IVsTextLines buffer;
            IVsEnumLineMarkers markersEnum;
            if (ErrorHandler.Failed(view.GetBuffer(out buffer)) ||
                ErrorHandler.Failed(buffer.EnumMarkers(span.iStartLine, span.iStartIndex, span.iEndLine, span.iEndIndex, 0, (uint)ENUMMARKERFLAGS.EM_ALLTYPES, out markersEnum)))
            {
                return Enumerable.Empty<IVsTextLineMarker>();
            }

            var markers = new List<IVsTextLineMarker>();
            IVsTextLineMarker marker;
            // Next returns S_OK while markers remain, and any other code ends the loop.
            while (markersEnum.Next(out marker) == VSConstants.S_OK)
            {
                markers.Add(marker);
            }
            return markers;
        }
    }
}
