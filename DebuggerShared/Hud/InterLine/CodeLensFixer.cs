/*
 * Widens code text under CodeLens adornments in the "Inter Line Adornment" layer so the lens has
 * room beside it. HandleCodelensSubscriptions compares the layer's canvas children with the stored
 * set and moves SizeChanged handlers to match. It respaces when that set changes, and every resize
 * also respaces. SpaceOutTextUnderCodeLens takes the line at each lens's bottom edge and has
 * SpaceTextOut add expander space. That space goes into the stretch from the first non-blank
 * character to the first '(' until it is as wide as the lens plus 5.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Hud.InterLine
{
    internal sealed class CodeLensFixer : ICodeLensFixer
    {
        private ImmutableHashSet<FrameworkElement> _codelenses;
        private readonly InterLineAdornmentExpander _expander;
        private readonly IWpfTextView _view;
        private readonly InterLineAdornmentManager _interLineAdornmentManager;
        private readonly IAdornmentLayer _codelensLayer;

        public CodeLensFixer(InterLineAdornmentExpander expander, IWpfTextView view, InterLineAdornmentManager interLineAdornmentManager)
        {
            _expander = expander;
            _view = view;
            _interLineAdornmentManager = interLineAdornmentManager;
            _codelensLayer = view.GetAdornmentLayer("Inter Line Adornment");
            _view.Closed += ViewOnClosed;
            _codelenses = ImmutableHashSet<FrameworkElement>.Empty;
        }

        private void ViewOnClosed(object sender, EventArgs eventArgs)
        {
            _codelenses.ForEach(x => x.SizeChanged -= CodelensSizeChanged);
        }

        private void CodelensSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // A disposed view during layout is ignored; other failures are logged without
                // showing UI.
                SpaceOutTextUnderCodeLens();
            }
            catch (ObjectDisposedException)
            {
            }
            
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("CodeLensSizeChanged",
                    exception);
            }
        }

        public void SpaceOutTextUnderCodeLens()
        {
            var codeLenses = _codelensLayer.Elements
                .Where(IsCodeLens)
                .Select(GetAdornmentRect)
                .ToList();

            
            foreach (var rect in codeLenses)
            {
                // Getting the line at the code lens bounds
                var currentLine = _view.GetTextViewLineContainingYPosition(rect.Bottom);
                if (currentLine == null)
                {
                    // no line, nothing to do.
                    continue;
                }

                var span = GetBeginningOfMethodDeclaration(currentLine.Extent);
                // Creating the  space in the text for the code lens
                SpaceTextOut(span, rect.Width + 5);
            }
        }

        private bool IsCodeLens(IAdornmentLayerElement ador)
        {
            try
            {
                // An element counts as a lens when its first visual child's type name contains
                // "CodeLens"; any lookup failure means it is not one.
                return VisualTreeHelper.GetChild(ador.Adornment, 0).GetType().FullName.Contains("CodeLens");
            }
            catch
            {
                return false;
            }
        }

        private static Rect GetAdornmentRect(IAdornmentLayerElement adornment)
        {
            var matrix = adornment.Adornment.RenderTransform.Value;

            var adornmentChild = (FrameworkElement)((Panel)adornment.Adornment).Children[0];

            // Position comes from the render transform offsets, size from the first child's actual
            // size.
            return new Rect(new Point(matrix.OffsetX, matrix.OffsetY),
                new Size(adornmentChild.ActualWidth, adornmentChild.ActualHeight));

        }

        
        private void SpaceTextOut(SnapshotSpan span, double width)
        {
            SnapshotSpan s = span;
            if (!_view.TextViewLines.FormattedSpan.Contains(span))
            {
                return;
            } 

            // availableWidth is how much narrower the text is than the lens; nothing changes when
            // it is already wide enough.
            var textWidth = GetTextWidth(_view, s);
            var text = s.GetText();
            
            var availableWidth = Math.Max(0, width - textWidth);
            if (availableWidth == 0)
            {
                return;
            }
            

            // Existing space is cleared first, even when the check below then stops because no
            // adorned line contains the span.
            _expander.RemoveSpace(s);

            if (!_interLineAdornmentManager.GetAdornedLines().Any(line => line.Extent.Contains(span)))
            {
                return;
            }
            // Space indices plus the text length are the gap slots; every other index except the
            // last takes up to 1 unit. Example: "void Foo" needing 12 gives indices 0-3 and 5-6
            // one unit each, then the remaining 6 splits as 3 at index 4 and 3 at the end.
            var spaceBetweenSpaces = text.IndicesOf(" ", true).Concat(text.Length.Yield()).ToList();
            var nonWhiteSpaces = Enumerable.Range(0, text.Length - 1).Except(spaceBetweenSpaces).ToList();

            foreach (var space in nonWhiteSpaces)
            {
                // The share is recomputed from the shrinking remainder over the fixed count, so it
                // stays at most 1 per character.
                var value = Math.Min(1  , availableWidth/nonWhiteSpaces.Count());
                _expander.CreateSpace(s.Start + space, value, PositionAffinity.Successor);
                availableWidth -= value;
            }

            if (availableWidth > 0)
            {
                foreach (var space in spaceBetweenSpaces)
                {
                    // Whatever remains is spread evenly across the space slots with predecessor
                    // affinity.
                    _expander.CreateSpace(s.Start + space, availableWidth/spaceBetweenSpaces.Count,
                        PositionAffinity.Predecessor);
                }
            }
        }

        private static SnapshotSpan GetBeginningOfMethodDeclaration(SnapshotSpan span)
        {
            var text = span.GetText();
            // Example: "    int Foo(int x)" gives the span from index 4 up to the '(' at index 11;
            // without '(' it runs to the line end.
            SnapshotPoint start = span.Start + text.FirstIndexWhere((c, i) => !char.IsWhiteSpace(c));
            var methodNameEnds = (text.IndexOf('(') == -1) ? span.End : span.Start + text.IndexOf('(');

            return new SnapshotSpan(start, methodNameEnds);
        }

        private static double GetTextWidth(IWpfTextView view, SnapshotSpan s)
        {
            // Measures all but the last character, so spans of length 0 or 1 measure 0.
            var length = s.Length - 1;
            if (length < 1)
            {
                return 0;
            }
            return Enumerable.Range(0, length).Sum(i => view.TextViewLines.GetCharacterBounds(s.Start + i).Width);
        }

        public void HandleCodelensSubscriptions()
        {
            // Collects every child of every element in the layer, not only lenses, and casts each
            // adornment to Canvas.
            var codelens = _codelensLayer.Elements
                .Select(x => (Canvas)x.Adornment)
                .SelectMany(c => c.Children.Cast<FrameworkElement>())
                .ToImmutableHashSet();

            var diff = _codelenses.Diff(codelens);

            diff.Added.ForEach(e => e.SizeChanged += CodelensSizeChanged);
            diff.Removed.ForEach(e => e.SizeChanged -= CodelensSizeChanged);
            _codelenses = codelens;

            // Respaces only when the set of tracked elements changed.
            if (diff.Added.Any() || diff.Removed.Any())
            {
                SpaceOutTextUnderCodeLens();
            }
        }
       
    }
}
