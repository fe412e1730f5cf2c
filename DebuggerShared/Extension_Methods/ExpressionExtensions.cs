/*
 * Turns a syntax node's source range into rectangles in the text view's client area, converted to
 * WPF units. The single-line method maps the node's start and end positions through the view and
 * adds one line height to get the bottom edge. The multi-line method splits the range into one
 * rectangle per line, each paired with the position where that line's rectangle starts.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Helpers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.VisualStudio.TextManager.Interop;
using DebuggerShared.Misc;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Services;
using EnvDTE;
using DebuggerShared.Extension_Methods.DotNet_Extensions;

namespace DebuggerShared.Extension_Methods
{
    public static class ExpressionExtensions
    {
        #region SyntaxNode extensions

        public static Rect GetNodeClientRect(this SyntaxNode node, IVsTextView view)
        {
            #region Get nodeBounds
            
            var nodeBounds = node.GetCodeRange();
            
            #endregion
            
            // Only line numbers are compared; a node spanning two or more lines throws here, and
            // GetMultiLineNodeClientRect handles that case.
            if (nodeBounds.GetBeginLocation().Line != nodeBounds.GetEndLocation().Line)
            {
                throw new InvalidOperationException("This function may not be used for multi-line expressions. Use GetMultiLineNodeClientRect");
            }

            var nodeStart = view.GetClientPointFromLineColumn1Based(nodeBounds.GetBeginLocation());
            var nodeEnd = view.GetClientPointFromLineColumn1Based(nodeBounds.GetEndLocation());
            // Both mapped points lie at the top of the line, so adding one line height moves the
            // bottom edge down to cover the text.
            nodeEnd.Y += view.GetLineHeight();

            // The view yields physical pixels; the rectangle is converted so it can be placed in
            // WPF layout.
            return WpfUtils.ConvertFromPhysicalToWpfCoordinate(new Rect(nodeStart, nodeEnd));
        }

        public static IEnumerable<LocationRect> GetMultiLineNodeClientRect(this SyntaxNode node, IVsTextView view)
        {
            #region Get nodeBounds

            var nodeBounds = node.GetCodeRange();

            #endregion

            DebuggerPosition start = nodeBounds.GetBeginLocation();
            DebuggerPosition end = nodeBounds.GetEndLocation();

            int numberOfLines = end.Line - start.Line + 1;

            // A one-line node reuses GetNodeClientRect, so both methods give the same result in
            // that case.
            if (numberOfLines == 1)
            {
                return new[] { new LocationRect(start, node.GetNodeClientRect(view)) };
            }

            LocationRect[] result = new LocationRect[numberOfLines];

            for (int i = 0; i < numberOfLines; i++)
            {
                DebuggerPosition position = new DebuggerPosition(start.Line + i, 0);
                Point nodeStart, nodeEnd;
                // The first line runs from the node's start column to the line's last column; the
                // column 0 set above is replaced in every branch.
                if (i == 0)
                {
                    position = new DebuggerPosition(position.Line, start.Column);
                    int lineLength = view.GetBuffer().GetLastColumnOfLine1Based(position.Line);

                    nodeStart = view.GetClientPointFromLineColumn1Based(new DebuggerPosition(position.Line, start.Column));
                    // The end point is taken on the next line, so the rectangle's bottom edge sits
                    // one line below its top and the rectangle spans the line's height.
                    nodeEnd = view.GetClientPointFromLineColumn1Based(new DebuggerPosition(position.Line + 1, lineLength));
                }
                else if (i == numberOfLines - 1)
                {
                    // The last line runs from the line's first column, as the buffer reports it,
                    // to the node's end column.
                    int firstColumnOfLine = view.GetBuffer().GetFirstColumnOfLine1Based(position.Line);
                    position = new DebuggerPosition(position.Line, firstColumnOfLine);

                    nodeStart = view.GetClientPointFromLineColumn1Based(new DebuggerPosition(position.Line, firstColumnOfLine));
                    nodeEnd = view.GetClientPointFromLineColumn1Based(new DebuggerPosition(position.Line + 1, end.Column));
                }
                else
                {
                    // Lines in between span from the first to the last column of the line.
                    int firstColumn = view.GetBuffer().GetFirstColumnOfLine1Based(position.Line);
                    int lastColumn = view.GetBuffer().GetLastColumnOfLine1Based(position.Line);

                    position = new DebuggerPosition(position.Line, firstColumn);
                    nodeStart = view.GetClientPointFromLineColumn1Based(new DebuggerPosition(position.Line, firstColumn));
                    nodeEnd = view.GetClientPointFromLineColumn1Based(new DebuggerPosition(position.Line + 1, lastColumn));
                }

                // For the 10-to-12 example the positions are (10, start column), (11, first column
                // of 11) and (12, first column of 12).
                result[i] = new LocationRect(position, WpfUtils.ConvertFromPhysicalToWpfCoordinate(new Rect(nodeStart, nodeEnd)));
            }

            return result;
        }

        #endregion
    }
}
