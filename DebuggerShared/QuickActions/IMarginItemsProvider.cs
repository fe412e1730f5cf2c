using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions;
using DebuggerShared.Misc;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.QuickActions
{
    /// <summary>
    /// A source of quick-action margin items (caret, declaration, breakpoint glyph, exception);
    /// ContextActionsVisualizationController imports every one of them.
    /// </summary>
    [InheritedExport]
    public interface IMarginItemsProvider
    {
        event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged;

        IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Span lines);

        void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection);
    }
}
