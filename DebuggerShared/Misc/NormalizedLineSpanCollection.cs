/*
 * Adds no behavior of its own: both constructors hand their spans to the editor's normalized span
 * collection, which sorts them and merges overlapping ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.Misc {
    public class NormalizedLineSpanCollection : NormalizedSpanCollection {
        public NormalizedLineSpanCollection(IEnumerable<Span> spans) : base(spans) {
        }

        public NormalizedLineSpanCollection(Span span) : base(span) {
        }
    }
}
