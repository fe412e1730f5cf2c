/*
 * Keeps one margin item for each breakpoint that passes FilterBreakpoint and is mapped to an
 * actual location. Items are stored in _contextActions, keyed by the breakpoint identifier's Guid.
 * The constructor seeds items from the manager's current breakpoints and then follows its Added,
 * Deleted, Updated and LocationChanged events. Each change raises MarginItemsChanged for the
 * affected line spans so the margin repaints them, and GetMarginItems answers queries by document
 * path and line range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.QuickActions.Tracepoint;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.Visualizer.TracePoints.ContextActions
{
    public abstract class
        BreakpointMarginItemsProviderBase<TBreakpointInfo, TBreakpointContext> : ContextActionsProvider<TBreakpointContext>,
            IMarginItemsProvider
        where TBreakpointInfo : BreakpointInfoBase
        where TBreakpointContext : BreakpointContextBase<TBreakpointInfo>
    {
        /// <summary>
        /// The priority passed to every margin item this provider creates.
        /// </summary>
        private const int Priority = 3000;

        /// <summary>
        /// Holds at most one item per breakpoint Guid; Dictionary.Add in CreateContextAction throws
        /// if that Guid is already present.
        /// </summary>
        private readonly IDictionary<Guid, MarginItem> _contextActions = new Dictionary<Guid, MarginItem>();

        /// <summary>
        /// The event starts with an empty handler, so invoking it needs no subscribers.
        /// </summary>
        public event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged =
            (a, b) => { };

        protected BreakpointMarginItemsProviderBase(
            BreakpointsManagerBase<TBreakpointInfo> manager,
            IEnumerable<IMenuItemBuilder<TBreakpointContext>> menuItemBuilders)
            : base(menuItemBuilders)
        {
            // Derived overrides of FilterBreakpoint, CreateBreakpointContext and
            // GetContextActionIconUri run here, before the derived constructor body, so they must
            // not depend on state that body sets. No change event is raised for these initial
            // items.
            manager.Items.Where(FilterBreakpoint).ForEach(item => CreateContextAction(item));
            manager.Added += OnAdded;
            manager.Deleted += OnDeleted;
            manager.Updated += OnUpdated;
            manager.LocationChanged += OnLocationChanged;
        }

        protected abstract TBreakpointContext CreateBreakpointContext(TBreakpointInfo value);

        protected virtual bool FilterBreakpoint(TBreakpointInfo breakpoint)
        {
            return true;
        }

        private void OnAdded(object sender, BreakpointAddedEventArgs<TBreakpointInfo> e)
        {
            // An already-known Guid is ignored, which keeps the later Add from throwing.
            if (!_contextActions.ContainsKey(e.BreakpointInfo.Identifier.Guid))
            {
                if (!FilterBreakpoint(e.BreakpointInfo))
                    return;
                // The event is raised only when an item was really created; unmapped breakpoints
                // yield false.
                if (CreateContextAction(e.BreakpointInfo))
                    RaiseMarginItemsChanged(e.BreakpointInfo.Location, e.BreakpointInfo.ActualLocation);
            }
        }

        private void OnDeleted(object sender, BreakpointDeletedEventArgs<TBreakpointInfo> e)
        {
            MarginItem marginItem;

            if (_contextActions.TryGetValue(e.BreakpointInfo.Identifier.Guid, out marginItem))
            {
                _contextActions.Remove(e.BreakpointInfo.Identifier.Guid);
                RaiseMarginItemsChanged(e.BreakpointInfo.Location, e.BreakpointInfo.ActualLocation);
            }
        }

        private void OnUpdated(object sender, BreakpointUpdatedEventArgs<TBreakpointInfo> e)
        {
            MarginItem marginItem;

            // The old item is removed by its own Guid and its stored path and line are repainted,
            // so the spot where its icon was drawn is cleared.
            if (_contextActions.TryGetValue(e.OldBreakpointInfo.Identifier.Guid, out marginItem))
            {
                _contextActions.Remove(e.OldBreakpointInfo.Identifier.Guid);
                MarginItemsChanged?.Invoke(this, new MarginItemsChangedEventArgs(marginItem.DocumentFullPath,
                    new NormalizedLineSpanCollection(new Span(marginItem.LineNumber, 1))));
            }
            // The replacement is created only if the new info passes the filter and is mapped.
            if (!FilterBreakpoint(e.NewBreakpointInfo))
                return;
            if (CreateContextAction(e.NewBreakpointInfo))
                RaiseMarginItemsChanged(e.NewBreakpointInfo.Location, e.NewBreakpointInfo.ActualLocation);
        }

        private void OnLocationChanged(object sender, BreakpointLocationChangedEventArgs e)
        {
            MarginItem marginItem;

            // Only breakpoints that already have an item and a non-null new location are handled.
            if (e.ActualLocation != null && _contextActions.TryGetValue(e.Identifier.Guid, out marginItem))
            {
                // This is action based on knowledge that will move the icon, so lets just cheat and update the
                // Cooridnates. We need to restructure the BreakpointManager to enable a proper updated event.
                var originalLine = marginItem.LineNumber;
                // Only LineNumber is changed in place; the item keeps the document path it was
                // created with.
                marginItem.LineNumber = e.ActualLocation.Location.Line;

                var collection = new NormalizedLineSpanCollection(new[]
                {
                    new Span(originalLine, 1),
                    new Span(e.ActualLocation.Location.Line, 1)
                });
                MarginItemsChanged?.Invoke(this,
                    new MarginItemsChangedEventArgs(e.ActualLocation.FilePath, collection));
            }
        }

        public IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Span lines)
        {
            return _contextActions.Values
                .Where(mi => mi.DocumentFullPath.IsSameFileName(documentFullPath) && lines.Contains(mi.LineNumber));
        }

        public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection)
        {
        }

        /// <summary>
        /// Returns true only after an item has been added. An unmapped breakpoint returns false and
        /// gets an item later, when an Added or Updated event carries a location.
        /// </summary>
        private bool CreateContextAction(TBreakpointInfo value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // If the breakpoint is unmapped there is no need to create it, it will be created only when it gets mapped.
            if (value.ActualLocation == null)
                return false;

            // The context is built by the derived class, and the margin item is placed at the
            // actual location's line and file.
            var breakpointContext = CreateBreakpointContext(value);

            var item = CreateMarginItem(
                breakpointContext,
                Priority,
                value.ActualLocation.Location.Line,
                value.ActualLocation.FilePath,
                GetContextActionIconUri(value),
                VisualStudioMode.All);

            _contextActions.Add(value.Identifier.Guid, item);

            return true;
        }

        internal abstract string GetContextActionIconUri(TBreakpointInfo value);

        private void RaiseMarginItemsChanged(BreakpointLocation location, FileLocation actuaLocation)
        {
            if (MarginItemsChanged != null)
            {
                // Repaints a single line at the actual location.
                var lineCollection = new NormalizedLineSpanCollection(new Span(actuaLocation.Location.Line, 1));

                MarginItemsChanged(this, new MarginItemsChangedEventArgs(actuaLocation.FilePath, lineCollection));
            }
        }
    }
}
