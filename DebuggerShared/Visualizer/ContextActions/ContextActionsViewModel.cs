/*
 * Holds the view model for one editor line's quick-actions glyph, built from that line's margin
 * items, which arrive already sorted. The order of the items decides which icon is emphasized and
 * which menu entry comes first. Menu controls are built fresh each time MenuItems is read. A line
 * connector view model, shown only when some line updater asks for it, holds the guide line's
 * coordinates. A screen position change is passed on to every line updater.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.QuickActions;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.ContextActions
{
    public sealed class ContextActionsViewModel : MarginItemViewModel
    {
        private readonly IOrderedEnumerable<MarginItem> _sortedMarginItems;
        private readonly IEnumerable<ILineUpdater> _lineUpdaters;
        private bool _isSubmenuOpen;
        private LineConnectorViewModel _lineConnectorViewModel;
        private Point _marginItemScreenCoordinates;
        private string _iconUri;

        /// <summary>
        /// Only the top-priority item, the first one, decides whether the connector line is shown.
        /// The line starts at (20, 8) and its end stays at (0, 0) until it is set.
        /// </summary>
        public ContextActionsViewModel(IEnumerable<ILineUpdater> lineUpdaters, IOrderedEnumerable<MarginItem> sortedMarginItems)
        { 
            _lineUpdaters = lineUpdaters;
            _sortedMarginItems = sortedMarginItems;
            _iconUri = "QuickActions";
            LineConnectorViewModel = new LineConnectorViewModel(20, 8)
            {
                IsVisible = _lineUpdaters.Any(lu => lu.ShouldShowLine(_sortedMarginItems.FirstOrDefault())),
            };
        }

        /// <summary>
        /// Builds new controls on every read, because JoinIntoMenuItems creates them each time.
        /// </summary>
        public IEnumerable<Control> MenuItems
        {
            get { return JoinIntoMenuItems(_sortedMarginItems); }
        }

        public Point MarginItemScreenCoordinates
        {
            get { return _marginItemScreenCoordinates; }
            // Only a real change reaches the line updaters. No property change is raised for this
            // value.
            set
            {
                if (_marginItemScreenCoordinates.Equals(value))
                    return;
                _marginItemScreenCoordinates = value;
                _lineUpdaters.ForEach(lu => lu.UpdateTracepointWindowGuideLine());
            }
        }

        public string IconUri
        {
            // Stores only the short name, such as "QuickActions", and adds the resources path when
            // read. An unset icon reads as null.
            get { return _iconUri != null ? Consts.ResourcesPath + _iconUri : null; }
            set
            {
                if (_iconUri == value)
                    return;
                _iconUri = value;
                RaisePropertyChanged(nameof(IconUri));
            }
        }

        public bool IsSubmenuOpen
        {
            get { return _isSubmenuOpen; }
            set
            {
                _isSubmenuOpen = value;
                RaisePropertyChanged(nameof(IsSubmenuOpen));
            }
        }

        public LineConnectorViewModel LineConnectorViewModel
        {
            get { return _lineConnectorViewModel; }
            set
            {
                _lineConnectorViewModel = value;
                RaisePropertyChanged(nameof(LineConnectorViewModel));
            }
        }

        /// <summary>
        /// ORs together the modes of all items, so an item available in Design and another
        /// available in Break give Design | Break, and an empty list gives None.
        /// </summary>
        public VisualStudioMode AvailableInModes => _sortedMarginItems.Aggregate(VisualStudioMode.None, (current, mi) => current | mi.AvailableInModes);

        public string GetEmphasizedIcon(VisualStudioMode mode)
        {
            // Picks the first item, in priority order, that is available in the given mode, or
            // else the first item of all. The view model's own icon is used only when there are no
            // items.
            var marginItem = _sortedMarginItems.FirstOrDefault(mi => (mi.AvailableInModes & mode) != 0) ?? _sortedMarginItems.FirstOrDefault();
            if (marginItem != null)
            {
                return marginItem.IconUri;
            }

            return IconUri;
        }
        public bool ShouldShowKeyCombination => _sortedMarginItems.Any(i => i is IconChangingMarginItem);

        private static IEnumerable<Control> JoinIntoMenuItems(IEnumerable<MarginItem> marginItems)
        {
            // Skips items that have no menu entries and passes a separator factory to Join, so the
            // groups are joined with separators.
            var joinIntoMenuItems = marginItems.Select(mi => mi.MenuItemViewModels).Where(list => list.Any())
                .Join(() => MenuItemViewModel.Seperator);

            var allMenuItems = joinIntoMenuItems.ToList();

            var first = allMenuItems.FirstOrDefault();
            // Only the first entry of the joined list can be emphasized this way.
            if (first != null && first.IsEmphasized)
                first.Emphasize();
            
	        // Each entry becomes a control with a 14 by 14 icon.
	        return allMenuItems.Select(mi => mi.CreateControl(14, 14));
        }
    }
}
