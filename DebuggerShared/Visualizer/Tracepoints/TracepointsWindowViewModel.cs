/*
 * Backs the tracepoints window. Hits raised by the tracepoints manager are batched and appended to
 * the message collection on the dispatcher. The display text for each new tracepoint id is
 * recorded as it arrives and serves as the message column's auto-filter value. The collection's
 * count feeds the status bar indicator. Commands clear, export and open a message's source line, a
 * predicate filters by search term, and call stack documents are built on demand; a theme change
 * discards built documents so they are built again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Wpf;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.TracePoints;
using DebuggerShared.Visualizer.Tracepoints.DataGrid;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using Xceed.Wpf.DataGrid;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public class TracepointsWindowViewModel : ObservableObject
    {
        /// <summary>
        /// The command is enabled only when its parameter is a TracepointDisplayMessage, which
        /// GoToTracepoint relies on for its cast.
        /// </summary>
        [UsedImplicitly]
        public ICommand GoToLineCommand => _goToLineCommand ?? (_goToLineCommand = new RelayCommand(GoToTracepoint, o => o is TracepointDisplayMessage));

        public ICommand OpenCommand { get; set; }

        private static void GoToTracepoint(object o)
        {
            var tracepoint = ((TracepointDisplayMessage) o).Tracepoint;
            // A tracepoint without a resolved location is ignored.
            if (tracepoint != null && tracepoint.ActualLocation != null)
            {
                VisualStudioServices.Dte.ItemOperations.OpenFile(tracepoint.ActualLocation.FilePath, "{7651A703-06E5-11D1-8EBD-00A0C90F26EA}");
                ((EnvDTE.TextSelection)VisualStudioServices.Dte.ActiveDocument.Selection).GotoLine(tracepoint.ActualLocation.Location.Line, false);
            }
        }


        [UsedImplicitly]
        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                // Setting the same term again raises nothing and does not request the filter
                // again.
                if (value == _searchTerm) return;
                _searchTerm = value;
                RaisePropertyChanged(nameof(SearchTerm));
                FilterState = FilterState.ApplyFilter;
            }
        }

        /// <summary>
        /// Drives the grid's text filter: a new search term asks for the filter to be applied again.
        /// </summary>
        public FilterState FilterState
        {
            get { return _filterState; }
            set
            {
                _filterState = value;
                RaisePropertyChanged(nameof(FilterState));
            }
        }
        private FilterState _filterState;

        [UsedImplicitly]
        public ICommand ClearCommand => _clearCommand ?? (_clearCommand = new RelayCommand(Clear));
        private ICommand _clearCommand;

        private void Clear(object control)
        {
            // Emptying every column's auto-filter values and switching the mode to None and back
            // to And leaves And filtering active with no values selected.
            var collectionView =  (DataGridCollectionView)(control as DataGridControl).ItemsSource;


            collectionView.AutoFilterValues.Values.ForEach(v => v.Clear());
            collectionView.AutoFilterMode = AutoFilterMode.None;

            collectionView.AutoFilterMode = AutoFilterMode.And;

            // Messages, recorded display texts and the manager's interned strings are all dropped,
            // so later filter values start from an empty map.
            _messages.Clear();
            _idToRawMessageDictionary.Clear();
            _manager.ClearStringInternMechanism();
        }

        /// <summary>
        /// Export is available only when there is at least one message.
        /// </summary>
        [UsedImplicitly]
        public ICommand ExportCommand => _exportCommand ?? (_exportCommand = new RelayCommand(Export, _ => _messages.Count > 0));
        private ICommand _exportCommand;

        private void Export(object grid)
        {
            DataGridControl dataGridControl = grid as DataGridControl;
            if (dataGridControl == null) return;
            TracepointExporter.Export(dataGridControl, _messages);
        }

        [UsedImplicitly]
        public Predicate<object> SearchTermFilterPredicate => _searchTermFilter ?? (_searchTermFilter = obj =>
        {
            var message = obj as TracepointDisplayMessage;
            if (message != null)
            {
                // A message matches when its text or, if present, its stack trace contains the
                // search term; non-message items never match.
                bool matches = message.Message.ToString().Contains(SearchTerm, false);

                if (message.StackTrace != null)
                {
                    matches = matches || message.StackTrace.ToString().Contains(SearchTerm, false);
                }

                return matches;
            }
            return false;
        });

        private Predicate<object> _searchTermFilter;
        private string _searchTerm;

        [UsedImplicitly]
        public ObservableRangeCollection<TracepointDisplayMessage> TraceMessages => _messages;

        private readonly ObservableRangeCollection<TracepointDisplayMessage> _messages = new ObservableRangeCollection<TracepointDisplayMessage>();
        private readonly IDictionary<int, string> _idToRawMessageDictionary = new Dictionary<int, string>();
        private readonly TracepointsManager _manager;
        private ICommand _goToLineCommand;


        private readonly CallStackDocumentBuilderBase<TracepointStackFrame> _stackTraceBuilder;

        private bool _shouldPopupStayOpen;

        private StatusBarIndicatorModel _statusBarIndicatorModel;

        private bool _isListening;

        public TracepointsWindowViewModel(
            TracepointsManager manager,
            StatusBarIndicatorModel statusBarIndicatorModel,
            IThemingManager themingManager,
            IRoslynServices roslynServices)
        {
            if (manager == null) throw new ArgumentNullException(nameof(manager));

            // The null check for statusBarIndicatorModel runs after this assignment but before
            // anything is stored.
            _shouldPopupStayOpen = false;

            if (statusBarIndicatorModel == null) throw new ArgumentNullException(nameof(statusBarIndicatorModel));

            _manager = manager;
            _statusBarIndicatorModel = statusBarIndicatorModel;
            
            _stackTraceBuilder = new TracepointsDocumentBuilder(roslynServices, themingManager, this);

            MessageQueryDistinctValueHandler = MessageQueryDistinctValue;

            // A document discarded here is rebuilt by OpenCallstack the next time that stack is
            // opened.
            themingManager.ThemeChanged += (sender, args) =>
            {
                TraceMessages?.Select(m => m.StackTrace)
                              .WhereNotNull()
                              .ForEach(s => s.Document = null);
            };

            OpenCommand = new RelayCommand(OpenCallstack);

            // The handler keeps the status bar's pending count equal to the number of messages.
            TraceMessages.CollectionChanged += MessagesCollectionChanged;
        }

    

        public void StartListeningToTracepointMessages()
        {
            // Only the first call subscribes, so a second call does not add duplicate messages.
            if (_isListening) return;
            _isListening = true;
            // TracepointHitEvent records the display text as each hit arrives. Buffer groups hits
            // into 300 ms batches, empty batches are dropped, and each batch is added in one
            // AddRange on the dispatcher.
            Observable.FromEventPattern<TracepointHitEventArgs>(h => _manager.TracepointHitEvent += h, h => _manager.TracepointHitEvent -= h)
                .Select(p => TracepointHitEvent(p.EventArgs).Message)
                .Buffer(TimeSpan.FromMilliseconds(300))
                .Where(p => p.Any())
                .ObserveOnDispatcher().Subscribe(p => TraceMessages.AddRange(p));
        }

        private void MessagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _statusBarIndicatorModel.PendingMessageCount = _messages?.Count ?? 0;
        }

        private void OpenCallstack(object o)
        {
            StackTraceDetails stackTraceDetails = (StackTraceDetails) o;
            if (stackTraceDetails.Document == null)
            {
                // The document is built only on the first open and reused until a theme change
                // clears it.
                stackTraceDetails.Document = _stackTraceBuilder.Build(stackTraceDetails.Lines, null);
            }
        }

        private TracepointHitEventArgs TracepointHitEvent(TracepointHitEventArgs e)
        {
            // Only the first hit for an id records its text; later hits keep it, and hits without
            // a tracepoint record nothing.
            if (!_idToRawMessageDictionary.ContainsKey(e.Message.Message.Id))
            {
                var existingTracepoint = e.Message.Tracepoint;
                if (existingTracepoint != null)
                {
                    _idToRawMessageDictionary.Add(e.Message.Message.Id, TracepointMessageFormatter.GetTracepointDisplayText(existingTracepoint));
                }
            }

            return e;
        }

        [UsedImplicitly]
        public EventHandler<QueryDistinctValueEventArgs> MessageQueryDistinctValueHandler { get; private set; }

        public bool ShouldPopupStayOpen
        {
            get { return _shouldPopupStayOpen; }
            set { _shouldPopupStayOpen = value;
                RaisePropertyChanged("ShouldPopupStayOpen");
            }
        }

        private void MessageQueryDistinctValue(object sender, QueryDistinctValueEventArgs e)
        {
            if (e.DataSourceValue is TraceMessageDetails traceMessageValue)
            {
                // Ids with no recorded text, such as hits that came without a tracepoint, are
                // grouped under "(Other)".
                e.DistinctValue = _idToRawMessageDictionary.ContainsKey(traceMessageValue.Id) ? _idToRawMessageDictionary[traceMessageValue.Id] : @"(Other)";
            }
        }
    }
}
