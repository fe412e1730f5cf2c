/*
 * View models for the foreach window. ForEachStatementDataView wraps one loop's data: when the
 * iterated collection is present, it builds a watch tree of it, highlights the child at the
 * current iteration, turns on collection filtering and expands the root. WhatToDisplay then picks
 * between that tree and a message object. ForeachStatementDataItemView wraps a single value and
 * turns its highlighted flag into a yellow or transparent brush. It raises change notification so
 * bound items recolor.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.ForEach.Control
{
    class ForeachStatementDataItemView : INotifyPropertyChanged
    {
        private readonly IDataValue _item;
        private bool _isHighlighted;
        private Brush _highlightColor;
        private readonly System.Windows.Media.SolidColorBrush _HighlightBrush = Brushes.Yellow;

        public ForeachStatementDataItemView(IDataValue item)
        {
            _item = item;
            // Going through the property rather than the field means the brush starts as
            // transparent instead of null.
            IsHighlighted = false;
        }

        public string DisplayText => _item.ToString();

        public IDataValue DataValue => _item;

        public bool IsHighlighted
        {
            get { return _isHighlighted; }

            set
            {
                _isHighlighted = value;
                if (_isHighlighted)
                {
                    HighlightColor = _HighlightBrush;
                }
                else
                {
                    HighlightColor = Brushes.Transparent;
                }
            }
        }

        public Brush HighlightColor
        {
            get { return _highlightColor; }

            // Only IsHighlighted sets the brush, which keeps the flag and the color in step.
            private set
            {
                _highlightColor = value;
                TriggerPropertyChange(nameof(HighlightColor));

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void TriggerPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    class ForEachStatementDataView : INotifyPropertyChanged
    {
        private readonly ForeachStatementData _data;
        private ForeachStatementDataItemView _highlightenedItem;
        private WatchTree.Model.WatchTree _watchTreeView;

		public WatchTree.Model.WatchTree WatchTreeView
		{
			get => _watchTreeView;
		    private set
			{
				_watchTreeView = value;
				// WhatToDisplay is announced too, because its result depends on the tree.
				PropertyChanged.Fire(this, GetString.Of(() => WatchTreeView));
				PropertyChanged.Fire(this, GetString.Of(() => WhatToDisplay));
			}
		}

		[UsedImplicitly]
        public object WhatToDisplay
        {
            get
            {
                // The order of checks matters: with no iteration total, the missing-library
                // message wins even if a tree exists. Otherwise the tree is shown, and with
                // neither the Load All prompt appears.
                if (_data.TotalIterations == null)
                {
                    return ForeachVisUserMessage.CannotBeShownBecaseSystemCodeDllIsMissing;
                }

                if( WatchTreeView != null )
					return WatchTreeView;

				return ForeachVisUserMessage.PressLoadAll;
            }
        }

		public ForEachStatementDataView(ForeachStatementData data)
		{
			_data = data;
			if (_data.CollectionBeingIterated != null)
			{
				var watchTreeView = ViewModelLocator.ResolveViewModel<WatchTree.Model.WatchTree>();
				watchTreeView.Context = SolvaVexContext.Foresee;
				watchTreeView.SetVariablesBeingPresented(_data.CollectionBeingIterated);
				// The current iteration is clamped to at least 0, so -1 highlights the first child
				// and iteration 3 highlights the fourth.
				watchTreeView.Root.Children.ElementAt(System.Math.Max(0, data.CurrentIteration)).IsHighlighted = true;
				watchTreeView.Root.IsCollectionFilterOn = true;
				// Only the last child gets its filter match set, from whether its display text is
				// a collection index.
				var node = watchTreeView.Root.Children.LastOrDefault();
				if (node != null)
					node.MatchesCollectionFilter = DebuggerNameAndValueStringParser.IsCollectionIndex(node.NodeDisplayText);

				// The tree is assigned, and listeners notified, before its root is expanded.
				WatchTreeView = watchTreeView;

				watchTreeView.SetIsExpanded(watchTreeView.Root, true);
			}
        }

        public bool IsLoadButtonVisible => _data.TotalIterations == null;

        public event PropertyChangedEventHandler PropertyChanged;
    }
    
}
