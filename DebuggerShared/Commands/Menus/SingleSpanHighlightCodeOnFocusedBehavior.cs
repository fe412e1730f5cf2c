/*
 * Highlights one fixed source range while the attached element has focus, by handing the base
 * behavior a single span.
 */
using System.Collections.Generic;
using DebuggerShared.ContextActions;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using System.Windows.Interactivity;

namespace DebuggerShared.Commands.Menus
{
    internal class SingleSpanHighlightCodeOnFocusedBehavior : HighlightCodeOnFocusedBehavior
    {
        readonly TextSpan _span;

        public SingleSpanHighlightCodeOnFocusedBehavior(TextSpan span, ContextClassifierProvider classifierProvider)
            : base(classifierProvider)
        {
            _span = span;
        }

        protected override IEnumerable<SnapshotSpan> GetSpans()
        {
            // The span is converted to an editor span and bound to the view's current snapshot
            // each time the spans are enumerated.
            yield return new SnapshotSpan(_classifier.TextView.TextSnapshot, _span.ToVsSpan());
        }

        public override Behavior CloneBehavior()
        {
            // The clone carries the same span and classifier provider.
            return new SingleSpanHighlightCodeOnFocusedBehavior(_span, _classifierProvider);
        }

    }
}
