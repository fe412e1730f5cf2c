/*
 * Keeps one exception-trail margin item tied to the line of the most recently created caret
 * context. The constructor subscribes to CaretContextFinder.ContextCreated, and each event
 * replaces the stored ExceptionContextData and line number. GetMarginItems yields a single item
 * when that line lies inside the requested span. Clear drops the context, so no item is produced
 * until the next event.
 */
using DebuggerShared.Commands.Menus;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using Microsoft.VisualStudio.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DebuggerShared.ContextActions.Exceptions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    class ExceptionsMarginItemProvider : ContextActionsProvider<ExceptionContextData>, IMarginItemsProvider
    {
        private const int Priority = 10000;

        /// <summary>
        /// Starts with a no-op handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged = (a, b) => { };

        private ExceptionContextData _context;
        private int _lineNumber;

        [ImportingConstructor]
        protected ExceptionsMarginItemProvider(CaretContextFinder caretContextFinder, [ImportMany] IEnumerable<IMenuItemBuilder<ExceptionContextData>> menuItemBuilders)
            : base(menuItemBuilders)
        {
            // A failure while subscribing is logged without showing the error UI, so building the
            // MEF part does not throw. The provider then stays without a context, because only the
            // event handler sets one.
            try
            {
                caretContextFinder.ContextCreated += OnCaretContextCreated;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Span lines)
        {
            if (
                _context == null
                || !lines.Contains(_lineNumber))
            {
                yield break;
            }

            yield return CreateMarginItem(_context, Priority, _lineNumber, documentFullPath, "ExceptionTrail");
        }

        public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection) { }

        private void OnCaretContextCreated(object sender, CaretContextChangedEventArgs e)
        {
            _context = new ExceptionContextData(SolvaVexContext.ExceptionTrail) { DebugMode = e.Context.Mode };
            _lineNumber = e.Context.CaretLocation.Line;
        }

        public void Clear()
        {
            _context = null;
        }
    }
}
