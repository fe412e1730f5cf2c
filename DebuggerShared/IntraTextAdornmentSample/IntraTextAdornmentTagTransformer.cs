/*
 * Base for editor taggers that turn data tags into intra-text adornments of a chosen UI element
 * type, storing the position affinity to use for those adornments and turning tag changes into
 * invalidated text spans.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Formatting;

namespace IntraTextAdornmentSample
{
    internal abstract class IntraTextAdornmentTagTransformer<TDataTag, TAdornment> :
        IntraTextAdornmentTagger<TDataTag, TAdornment>
        where TAdornment : UIElement
    {
        /// <summary>
        /// Nullable in type, but the constructor always assigns it, with Successor as the default.
        /// </summary>
        protected readonly PositionAffinity? adornmentAffinity;

        protected IntraTextAdornmentTagTransformer(
            IWpfTextView view,
            PositionAffinity adornmentAffinity = PositionAffinity.Successor)
            : base(view)
        {
            this.adornmentAffinity = adornmentAffinity;
        }

        /// <summary>
        /// Maps the changed span onto the buffer's current snapshot, which can be newer than the
        /// one the event was raised for, giving zero or more spans, and hands them to the base
        /// InvalidateSpans.
        /// </summary>
        void HandleDataTagsChanged(object sender, TagsChangedEventArgs args)
        {
            var changedSpans = args.Span.GetSpans(view.TextBuffer.CurrentSnapshot);
            InvalidateSpans(changedSpans);
        }
    }
}
