/*
 * Adds helpers on editor text views and buffers: finding the view of an open file, mapping between
 * line/column positions and client, screen or WPF points, reading and setting scroll positions,
 * and reaching the view's window frame, automation window and selection. Most coordinate, path and
 * content-type work goes to an IVsTextViewVirtualExtension, fetched from the component model on
 * first use and kept in a static field. Scroll helpers read the vertical or horizontal bar through
 * GetScrollInfo and map physical lines to buffer lines through the view's top layer. Where these
 * helpers convert positions themselves, they add one to the zero-based values the view returns.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Helpers;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using Window = EnvDTE.Window;
using DebuggerShared.Misc;
using DebuggerShared.Services;

namespace DebuggerShared.Extension_Methods
{
    public static class IVsTextViewExtensions
    {
        #region Fields

        /// <summary>
        /// This is the cached service instance; volatile makes a value set on one thread visible to
        /// others that read the property.
        /// </summary>
        private static volatile IVsTextViewVirtualExtension _vsTextViewVirtualExtension;

        private static IVsTextViewVirtualExtension VirtualExtension
        {
            get
            {
                // On first access the component model is queried; a null result is not stored, so
                // the property throws and queries again on the next access.
                if (_vsTextViewVirtualExtension == null)
                {
                    _vsTextViewVirtualExtension = 
                        VisualStudioServices.ComponentModel.GetService<IVsTextViewVirtualExtension>();

                    if (_vsTextViewVirtualExtension == null)
                    {
                        throw new InvalidOperationException(
                            "Initialize function wasn't executed.");
                    }
                }

                return _vsTextViewVirtualExtension;
            }
        }

        #endregion

        [CanBeNull]
        public static IVsTextView FromOpenDocumentByFullFilePath(this string filePath)
        {
            IVsUIHierarchy uiHierarchy;
            uint itemID;
            IVsWindowFrame windowFrame;
            
            // Returns null when the shell reports that the file is not open; otherwise the frame
            // found here is used to reach the text view.
            if (!VsShellUtilities.IsDocumentOpen(new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)VisualStudioServices.Dte),
                filePath, Guid.Empty,
                out uiHierarchy, out itemID, out windowFrame))
            {
                return null;
            }

            return VsShellUtilitiesEx.SafeGetTextView(windowFrame);
        }

        public static IVsTextLines GetBuffer(this IVsTextView view)
        {
            IVsTextLines result;
            view.GetBuffer(out result);
            return result;
        }

        public static string GetCaption(this IVsTextView view)
        {
            string result = null;
            // Null is returned when no window frame can be found for the view.
            var windowFrame = GetWindowFrame(view);
            if (windowFrame != null)
            {
                result = windowFrame.GetFrameCaption();
            }
            return result;
        }

        public static Rect GetRect(this IVsTextView view)
        {
            // Reads the rectangle of the view's native window through its handle.
            return NativeMethods.GetWindowRect(view.GetWindowHandle());
        }

        /// <summary>
        /// Returns a visual client point from a line and a column
        /// (the point is client to the applications window.) Both line and column are one based.
        /// The point is relative to the view's window.
        /// Note: In WPF, the point will not be DPI independant.
        /// </summary>
        public static Point GetClientPointFromLineColumn1Based(this IVsTextView view, DebuggerPosition columnLine)
        {
            return VirtualExtension.GetClientPointFromLineColumn1Based(view, columnLine);
        }

        /// <summary>
        /// Same as GetClientPosition, but returns a DPI independant point.
        /// </summary>
        public static Point GetDPIDepandentClientPointFromLineColumn1Based(this IVsTextView view, DebuggerPosition columnLine)
        {
            var pointInfo = VirtualExtension.GetClientPointFromLineColumn1Based(view, columnLine);
            // This is the same point as GetClientPointFromLineColumn1Based, converted from
            // physical pixels to WPF units so that it matches WPF layout under display scaling.
            return WpfUtils.ConvertFromPhysicalToWpfCoordinate(pointInfo);
        }

        [CanBeNull]
        public static string GetFullPath([NotNull] this IVsTextView view)
        {
            return VirtualExtension.GetFullPath(view);
        }

        public static string GetFullPath([NotNull] this IVsTextBuffer buffer)
        {
            return VirtualExtension.GetFullPath(buffer);
        }

        public static int GetVersion([NotNull] this IVsTextBuffer buffer)
        {
            return VirtualExtension.GetVersion(buffer);
        }

        public static DebuggerPosition? GetMousePosition(this IVsTextView view)
        {
            // The mouse point is in WPF units relative to the editor's visual element, and the
            // extension maps it to a one-based position, or null.
            var mousePosition = view.GetMousePositionInTextView();

            return VirtualExtension.GetLocationFromClientPoint1Based(view, mousePosition);
        }

        /// <summary>
        /// The mouse position relative to the view's editor surface, in WPF units.
        /// </summary>
        private static Point GetMousePositionInTextView(this IVsTextView view)
        {
            return Mouse.GetPosition(VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(view).VisualElement);
        }

        /// <summary>
        /// Returns the bottom one-based logical line of the given text view's viewport.
        /// </summary>
        public static int GetLogicalBottomLine1Based(this IVsTextView view)
        {
            // Maps the last visible physical line to a one-based buffer line: e.g. first visible
            // unit 100 and 30 visible lines give physical index 129, which is mapped through the
            // top layer and then has one added; Max keeps the index at the first visible unit when
            // no line is visible.
            var topLayer = view.GetTopLayer();
            int minUnit, maxUnit, visibleLines, firstVisibleUnit;
            GetScrollInfo(view, ScrollBarConstants.SB_VERT,
                out minUnit, out maxUnit, out visibleLines, out firstVisibleUnit);
            int bottomLocalPhysicalIndex = firstVisibleUnit + Math.Max(visibleLines - 1, 0);
            return topLayer.LocalLineIndexToBase(bottomLocalPhysicalIndex, 0).Line + 1;
        }

        /// <summary>
        /// Returns the top one-based logical line of the given text view's viewport.
        /// </summary>
        public static int GetLogicalTopLine1Based(this IVsTextView view)
        {
            // The physical top line is the vertical scroll position; the top layer maps it to a
            // zero-based buffer line, hence the plus one.
            var topline = view.GetPhysicalTopLine();
            var baseResult = view.GetTopLayer().LocalLineIndexToBase(topline, 0);
            return baseResult.Line + 1;
        }

        public static void SetLogicalBottonLine1Based(this IVsTextView view, int lineNumber)
        {
            Guard.Assert(lineNumber > 0, "Line number must be bigger than 0");
            int minUnit, maxUnit, visibleLines, firstVisibleUnit;
            GetScrollInfo(view, ScrollBarConstants.SB_VERT,
                out minUnit, out maxUnit, out visibleLines, out firstVisibleUnit);
            view.SetScrollPosition((int)ScrollBarConstants.SB_VERT, Math.Max(lineNumber - visibleLines, 0));
        }

        /// <summary>
        /// Returns the Physical top column of a given IVsTextView.
        /// </summary>
        public static int GetPhysicalLeftColumn(this IVsTextView view)
        {
            int minUnit, maxUnit, lineCount;
            int firstVisibleUnit;
            // The horizontal bar's first visible unit is the leftmost visible column.
            GetScrollInfo(view, ScrollBarConstants.SB_HORZ,
                out minUnit, out maxUnit, out lineCount, out firstVisibleUnit);
            return firstVisibleUnit;
        }

        /// <summary>
        /// Returns the Physical top line of a given IVsTextView.
        /// </summary>
        public static int GetPhysicalTopLine(this IVsTextView view)
        {
            int minUnit, maxUnit, lineCount;
            int firstVisibleUnit;
            GetScrollInfo(view, ScrollBarConstants.SB_VERT,
                out minUnit, out maxUnit, out lineCount, out firstVisibleUnit);
            return firstVisibleUnit;
        }

        /// <summary>
        /// Returns the height of a single line in the text view.
        /// </summary>
        public static int GetLineHeight(this IVsTextView view)
        {
            return VirtualExtension.GetLineHeight(view);
        }

        /// <summary>
        /// Returns a screen point from a line and a column
        /// (the point is relative to entire the screen)
        /// Both line and column are one based.
        /// </summary>
        public static Point GetScreenPointFromLineColumn1Based(this IVsTextView view, DebuggerPosition columnLine)
        {
            // The client point is found first, then ClientToScreen with the view's window handle
            // moves it to screen coordinates, still in physical pixels.
            var pt = view.GetClientPointFromLineColumn1Based(columnLine);

            return NativeMethods.ClientToScreen(view.GetWindowHandle(), pt);
        }


        /// <summary>
        /// Returns the topmost layer of a given text view.
        /// Throws if the view is not an IVsLayeredTextView or the layer cannot be retrieved.
        /// </summary>
        public static IVsTextLayer GetTopLayer(this IVsTextView view)
        {
            // Views without layers throw here rather than return null, so the line helpers that
            // call this throw for such views.
            if (!(view is IVsLayeredTextView))
            {
                throw new InvalidCastException("Unable to get IVsLayeredTextView from view");
            }
            var vsLayeredView = view as IVsLayeredTextView;
            IVsTextLayer result = null;
            // A failing hresult becomes an ExternalException that carries its value.
            int hresult = vsLayeredView.GetTopmostLayer(out result);
            if (ErrorHandler.Failed(hresult))
            {
                throw new ExternalException("Failed to 'GetTopMostLayer'. Error return value: " + hresult);
            }

            return result;
        }

        public static Window GetWindow(this IVsTextView view)
        {
            var frame = view.GetWindowFrame();

            Window result = null;
            if (frame != null)
            {
                object frameWindow = null;
                // The frame's ext-window-object property holds the automation Window; result stays
                // null when the view has no frame.
                frame.GetProperty((int)(__VSFPROPID.VSFPROPID_ExtWindowObject), out frameWindow);
                result = (Window) frameWindow;
            }

            return result;
        }

        #region Private Methods

        /// <summary>
        /// Passes the enum as the int bar index that the view's own GetScrollInfo expects.
        /// </summary>
        private static void GetScrollInfo(this IVsTextView view, ScrollBarConstants bar,
            out int minUnit, out int maxUnit, out int visibleLineCount, out int firstVisibleUnit)
        {
            view.GetScrollInfo((int)bar, out minUnit, out maxUnit, out visibleLineCount, out firstVisibleUnit);
        }


        /// <summary>
        /// Bar indices for GetScrollInfo; only SB_HORZ and SB_VERT are used here.
        /// </summary>
        public enum ScrollBarConstants
        {
            SB_HORZ = 0,
            SB_VERT = 1,
            SB_CTL = 2,
            SB_BOTH = 3
        }

        #endregion

        [CanBeNull]
        internal static IVsWindowFrame GetWindowFrame(this IVsTextView view)
        {
            IVsWindowFrame result = null;

            // Goes from the view to its site, then asks the site's service provider for the window
            // frame; a view without IObjectWithSite or without a site gives null, with a warning
            // logged.
            IObjectWithSite objSite = view as IObjectWithSite;
            IntPtr ptr;
            Guid guidService = typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider).GUID;
            if (objSite == null)
            {
                Logger.SolvaVex.WarnFormat("Failed to cast view to IObjectWithSite. View type: {0}", view.GetType());
            }
            else
            {
                objSite.GetSite(ref guidService, out ptr);

                if (ptr == IntPtr.Zero)
                {
                    Logger.SolvaVex.WarnFormat("Failed to get site for view. View type: {0}", view.GetType());
                }
                else
                {
                    Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = 
                        (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)Marshal.GetObjectForIUnknown(ptr);
                    // GetObjectForIUnknown makes the runtime wrapper hold its own reference, so
                    // the reference returned in ptr is released right away to keep the count
                    // balanced.
                    Marshal.Release(ptr);
                    Guid guidSVsWindowFrame = typeof(SVsWindowFrame).GUID;
                    Guid guidIVsWindowFrame = typeof(IVsWindowFrame).GUID;
                    // Asks for the SVsWindowFrame service as IVsWindowFrame; a zero pointer leaves
                    // result null and logs no warning.
                    serviceProvider.QueryService(ref guidSVsWindowFrame, ref guidIVsWindowFrame, out ptr);
                    if (ptr != IntPtr.Zero)
                    {
                        result = (IVsWindowFrame) Marshal.GetObjectForIUnknown(ptr);
                        Marshal.Release(ptr);
                    }
                }
                
            }

            return result;
        }

        /// <summary>
        /// Return the start and end location of the currently selected text.
        /// </summary>
        public static DebuggerRegion GetSelection(this IVsTextView view)
        {
            int lineAnchor, lineEnd, columnAnchor, columnEnd;
            // The view returns zero-based anchor and end positions; the anchor is where the
            // selection started and may lie after the end.
            view.GetSelection(out lineAnchor, out columnAnchor, out lineEnd, out columnEnd);

            DebuggerPosition anchor = new DebuggerPosition(lineAnchor + 1, columnAnchor + 1);
            DebuggerPosition end = new DebuggerPosition(lineEnd + 1, columnEnd + 1);
            
            // Ordering makes the region start at the earlier point: raw anchor (5,9) and end (2,0)
            // become (6,10) and (3,1), and the region runs from (3,1) to (6,10).
            if (anchor <= end)
                return new DebuggerRegion(anchor, end);

            return new DebuggerRegion(end, anchor);
        }

        public static string GetContentType(this IVsTextView view)
        {
            return VirtualExtension.GetContentType(view);
        }
    }
}
