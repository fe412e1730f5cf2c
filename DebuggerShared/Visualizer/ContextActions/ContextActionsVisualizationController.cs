/*
 * Acts as a single shared MEF part that gathers margin items from every provider and groups them
 * into one view model per editor line. Change events from the providers are forwarded as
 * ContextActionsChanged, and buffer changes are passed on to the providers. It also tracks the
 * current debugger mode, which starts as Design, and raises DebugModeChanged only when that mode
 * really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.Visualizer.ContextActions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ContextActionsVisualizationController : IVisualizationController
    {
        private readonly IEnumerable<IMarginItemsProvider> _marginItemProviders;
        private readonly IEnumerable<ILineUpdater> _lineUpdaters;

        [ImportingConstructor]
        public ContextActionsVisualizationController([ImportMany] IEnumerable<IMarginItemsProvider> marginItemProviders, [ImportMany] IEnumerable<ILineUpdater> lineUpdaters)
        {
            // An exception while wiring up is logged without notifying the user, which leaves the
            // fields that were not yet set as null.
            try
            {
                _marginItemProviders = marginItemProviders;
                _lineUpdaters = lineUpdaters;
                VisualStudioMode = VisualStudioMode.Design;
                foreach (var provider in _marginItemProviders)
                    provider.MarginItemsChanged += ProviderContextMarginItemsChanged;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler<MarginItemsChangedEventArgs> ContextActionsChanged = delegate { };
        public event EventHandler DebugModeChanged = delegate { };

        public IEnumerable<ContextActionsViewModel> GetMarginItems(string documentFullPath, Span lines)
        {
            var marginItems = _marginItemProviders.SelectMany(mip => mip.GetMarginItems(documentFullPath, lines));
            return GetMarginItemViewModels(marginItems);
        }

        public IEnumerable<ContextActionsViewModel> GetMarginItems(string documentFullPath, IEnumerable<Span> affectedLines)
        {
            // Queries each span on its own, so a line covered by two spans gives two view models.
            return affectedLines.SelectMany(lines => GetMarginItems(documentFullPath, lines));
        }

        /// <summary>
        /// This is a lazy iterator, so every enumeration regroups the items and creates new view
        /// models.
        /// </summary>
        private IEnumerable<ContextActionsViewModel> GetMarginItemViewModels(IEnumerable<MarginItem> marginItems)
        {
            IEnumerable<IGrouping<int, MarginItem>> groupedByLine = marginItems.GroupBy(mi => mi.LineNumber);
            foreach (var group in groupedByLine)
            {
                // Items without menu entries are dropped. The rest are sorted by descending
                // Priority, which the view model treats as its sorted order.
                var marginItemsForLine = group.Where(g => g.MenuItemViewModels.Any()).OrderByDescending(m => m.Priority);
                if (marginItemsForLine.Any())
                {
                    // The group key, LineNumber, is stored as the view model's one-based line
                    // number.
                    var viewModel = new ContextActionsViewModel(_lineUpdaters, marginItemsForLine) { LineNumberOneBased = marginItemsForLine.First().LineNumber};
                    yield return viewModel;
                }
            }
        }

        private void ProviderContextMarginItemsChanged(object sender, MarginItemsChangedEventArgs e)
        {
            ContextActionsChanged(this, e);
        }

        public void OnBreakStateChanged(DebuggerBreakStateData newState)
        {
            // The break state data is not used, and no reason is passed.
            OnDebugModeChanged(VisualStudioMode.Break, EnvDTE.dbgEventReason.dbgEventReasonNone);
        }

        public void OnEnterDesignMode(EnvDTE.dbgEventReason reason)
        {
            OnDebugModeChanged(VisualStudioMode.Design, reason);
        }

        public void OnEnterRunMode(EnvDTE.dbgEventReason reason)
        {
            OnDebugModeChanged(VisualStudioMode.Run, reason);
        }

        public void OnBufferChanged(string filePath)
        {
        }

        public void OnBufferChangedDelayed()
        {
        }

        private void OnDebugModeChanged(VisualStudioMode newMode, EnvDTE.dbgEventReason reason)
        {
            if (VisualStudioMode == newMode)
                return;

            // Entering Run because of a step leaves the stored mode unchanged and raises no event.
            if (newMode == VisualStudioMode.Run && reason == EnvDTE.dbgEventReason.dbgEventReasonStep)
            {
                return;
            }

            VisualStudioMode = newMode;
            DebugModeChanged(this, new global::DebuggerShared.Services.EventArgs.DebugModeChangedEventArgs());
        }

        public VisualStudioMode VisualStudioMode { get; private set; }

        public void NotifyProvidersBufferChanged(string documentFullPath, Misc.NormalizedLineSpanCollection lineCollection)
        {
            foreach (var provider in _marginItemProviders)
            {
                provider.NotifyBufferChanged(documentFullPath, lineCollection);
            }
        }
    }
}
