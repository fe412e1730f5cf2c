/*
 * A highlight behavior whose spans come from a delegate instead of being fixed when the behavior
 * is created. Each time it highlights, it calls the delegate again and converts the returned
 * Roslyn text spans into editor snapshot spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Commands.Menus
{
    class DynamicHighlightCodeOnFocusedBehavior : HighlightCodeOnFocusedBehavior
    {
        /// <summary>
        /// Called on every highlight, so its result may change between hovers.
        /// </summary>
        private readonly Func<IEnumerable<TextSpan>> _getSpans;

        public DynamicHighlightCodeOnFocusedBehavior(Func<IEnumerable<TextSpan>> getSpans, ContextClassifierProvider classifier)
            : base(classifier)
        {
            _getSpans = getSpans;
        }

        protected override IEnumerable<SnapshotSpan> GetSpans()
        {
            // Each span is mapped onto the classifier's current text snapshot at the moment of
            // highlighting.
            return _getSpans().Select(s => new SnapshotSpan(_classifier.TextView.TextSnapshot, s.ToVsSpan()));
        }

        public override System.Windows.Interactivity.Behavior CloneBehavior()
        {
            // The clone gets the same delegate and provider. Its base constructor looks up the
            // classifier again for the text view active at that point.
            return new DynamicHighlightCodeOnFocusedBehavior(_getSpans, _classifierProvider);
        }
    }
}
