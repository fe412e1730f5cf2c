/*
 * Walks one side's diff lines in order with a running character offset into that side's joined
 * text, yielding a span and change type for each stretch to colour: whole lines, or the pieces of
 * modified lines in Deep mode.
 */
using System.Collections.Generic;
using DiffPlex.DiffBuilder.Model;
using ICSharpCode.AvalonEdit.Rendering;

namespace DebuggerShared.Visualizer.CompareDiffWindow
{
    /// <summary>
    /// Colours one side of a side-by-side diff in a value editor: each changed stretch of the
    /// side's text (lines joined by '\n') with its kind of change. Shallow marks whole lines; Deep
    /// marks only the changed words of a modified line.
    /// </summary>
    public class DiffColorizing : IVisualLineTransformer
    {
        private readonly SideBySideDiffModel _model;
        private readonly bool _isLeft;
        private readonly ColorizingMode _mode;

        public DiffColorizing(SideBySideDiffModel model, bool isLeft, ColorizingMode mode)
        {
            _model = model;
            _isLeft = isLeft;
            _mode = mode;
        }

        public IEnumerable<KeyValuePair<TextSpan, ChangeType>> GetChangedSpans()
        {
            var offset = 0;
            foreach (var line in (_isLeft ? _model.OldText : _model.NewText).Lines)
            {
                // Null text counts as empty, so such a line yields nothing but still advances the
                // offset by one.
                var text = line.Text ?? string.Empty;
                // In Deep mode a modified line never yields a whole-line span, even when none of
                // its pieces is coloured.
                if (line.Type == ChangeType.Modified && _mode == ColorizingMode.Deep)
                {
                    var pieceOffset = offset;
                    foreach (var piece in line.SubPieces)
                    {
                        var length = piece.Text?.Length ?? 0;
                        if (piece.Type != ChangeType.Unchanged && piece.Type != ChangeType.Imaginary && length > 0)
                        {
                            yield return new KeyValuePair<TextSpan, ChangeType>(new TextSpan(pieceOffset, length), piece.Type);
                        }

                        // Every piece advances pieceOffset, coloured or not, so later pieces keep
                        // their place in the line.
                        pieceOffset += length;
                    }
                }
                else if (line.Type != ChangeType.Unchanged && line.Type != ChangeType.Imaginary && text.Length > 0)
                {
                    yield return new KeyValuePair<TextSpan, ChangeType>(new TextSpan(offset, text.Length), line.Type);
                }

                // Example: lines "ab" then "cde" start at offsets 0 and 3; if "cde" is modified
                // with pieces "c" unchanged and "de" modified, Deep yields start 4, length 2.
                offset += text.Length + 1;
            }
        }

        public struct TextSpan
        {
            public TextSpan(int start, int length)
            {
                Start = start;
                Length = length;
            }

            public int Start { get; }

            public int Length { get; }
        }
    }
}
