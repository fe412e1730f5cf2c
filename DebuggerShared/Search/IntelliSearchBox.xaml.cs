/*
 * Runs a watch-view search that is either a text search through an ISearchOrchestrator or a
 * conditional filter typed in an embedded code editor. Typing in text mode starts ContinualSearch,
 * a background polling loop that queries the orchestrator until its indexer stops indexing. Each
 * pass hands results to the UI thread for suggestions and counts, and feeds a static throttled
 * subject that expands and highlights the watch tree. Enter, the Search button, Search deeper and
 * the fields-only toggle all go through Search. Search reuses the existing index or starts a new
 * serialized one, depending on _forceNewSearch and the SearchType pair. SearchIndex and
 * TotalResults drive wrap-around, 1-based result navigation, and each index change is pushed back
 * to the orchestrator.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Roslyn;
using DebuggerShared.Search;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Themes;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI.FilterCreation.Editor;
using Lucene.Net.Documents;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerShared.Pro.Search;
using SolvaVex.Infrastructure.Common.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

#nullable enable
namespace DebuggerShared.Search
{
    public partial class IntelliSearchBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Search deeper and by the fields-only toggle so that the next Search builds a new
        /// serialized index instead of reusing the current one. While it is set, Enter in the
        /// editor always triggers Search. FinishSearching clears it.
        /// </summary>
        bool _forceNewSearch;

        /// <summary>
        /// The kind of index the last search was built with and the kind the next one wants. Search
        /// asks SearchWithSerialization to reuse the index only when these two kinds match and no
        /// new search is forced.
        /// </summary>
        private enum SearchType
        {
            LameIndexing,
            Regular,
            OnlyFieldsAndAutoProps,
            Deeper
        }


        /// <summary>
        /// Used in milliseconds in two places: as the sleep between ContinualSearch passes and as
        /// the timeout handed to IndexForLameSuggestions.
        /// </summary>
        private const int GetLameSuggestionTimeout = 200;
        /// <summary>
        /// Floor for the progress bar while indexing, so that a freshly started search shows a
        /// visible sliver. For example, a reported progress of 1 is shown as 3.
        /// </summary>
        private const int MIN_PROGRESS_BAR_VALUE = 3;
        /// <summary>
        /// True only while SetQueryToSelectedSuggestion writes a chosen suggestion into Text. The
        /// ContinualSearch started by that text change captures the flag and then neither rebuilds
        /// nor reopens the suggestion list.
        /// </summary>
        private bool _freezeAutosuggest;
        /// <summary>
        /// Replaced by each new ContinualSearch loop, so CancelContinualSearch only reaches the
        /// most recent loop. Callers cancel before starting another loop.
        /// </summary>
        private CancellationTokenSource _continualSearchCancellationTokenSource;
        /// <summary>
        /// IsLengthValidForSearch requires strictly more characters than this value. With 2, a
        /// query needs at least 3 characters before typing starts a search.
        /// </summary>
        private int _textLengthToStartSeggest = 2;
        /// <summary>
        /// The kind the next search wants. It follows the toggle state or Search deeper, and is
        /// compared with _lastSearchType.
        /// </summary>
        private SearchType _currentSearchType = SearchType.Regular;
        /// <summary>
        /// The kind the current index was built with. It is updated after a successful serialized
        /// search and set to LameIndexing when suggestion indexing starts.
        /// </summary>
        private SearchType _lastSearchType = SearchType.Regular;

        /// <summary>
        /// Used for the border and the counter text when a counted search has zero results.
        /// </summary>
        private readonly Brush _redBrush = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Read from the application resources when the control is constructed, so an application
        /// with that resource key must already exist.
        /// </summary>
        private readonly Brush _defaultBorderBrush = (Brush)System.Windows.Application.Current.Resources[ThemeResourcesSearchBox.SearchBoxBorderBrushKey];

        private readonly Brush _defaultForeground =
            new SolidColorBrush(Color.FromArgb(255, 139, 139, 139));

        /// <summary>
        /// Captured in the constructor. The Invoke helpers compare the calling thread with its
        /// thread to decide whether to marshal.
        /// </summary>
        private Dispatcher _dispatcher = null!;
        /// <summary>
        /// Shared by all instances. Every ContinualSearch pushes its orchestrator, completion flag
        /// and hit count here. The static constructor throttles it by 600 ms, so a burst of pushes
        /// while typing causes only one watch tree expansion, using the last item.
        /// </summary>
        private static readonly System.Reactive.Subjects.Subject<(ISearchOrchestrator searchOrchestrator, bool isSearchComplete, int docsLength)> _expandHighlightWatchTreeSubject = new System.Reactive.Subjects.Subject<(ISearchOrchestrator searchOrchestrator, bool isSearchComplete, int docsLength)>();
        /// <summary>
        /// Snapshot of SearchOrchestrator taken on load and at the start of each ContinualSearch.
        /// The background loop reads this field because dependency properties can only be read on
        /// the thread that owns the control.
        /// </summary>
        private ISearchOrchestrator? _searchOrchestrator = null;
        /// <summary>
        /// The query the current ContinualSearch loop polls with. It also holds the text of the
        /// last conditional search, which lets DoConditionalSearch skip a repeat of the same
        /// condition.
        /// </summary>
        private string? _currentSearchText = null;

        public static readonly DependencyProperty IsCollectionProperty =
            DependencyProperty.Register("IsCollection", typeof(bool), typeof(IntelliSearchBox),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty AutoEnterConditionalSearchProperty =
            DependencyProperty.Register("AutoEnterConditionalSearch", typeof(bool), typeof(IntelliSearchBox),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty SearchBoxForegroundProperty =
            DependencyProperty.Register("SearchBoxForeground", typeof(Brush), typeof(IntelliSearchBox));

        public static readonly DependencyProperty SearchBoxBorderProperty =
            DependencyProperty.Register("SearchBoxBorder", typeof(Brush), typeof(IntelliSearchBox));

        /// <summary>
        /// A 1-based position in the results, or 0 when there are none. Its change callback
        /// forwards both the old and the new value to the orchestrator.
        /// </summary>
        public static readonly DependencyProperty SearchIndexProperty =
            DependencyProperty.Register("SearchIndex", typeof(int), typeof(IntelliSearchBox),
                                        new FrameworkPropertyMetadata(OnSearchIndexChanged));

        /// <summary>
        /// Bound two-way to the editor text. Every change runs TextChanged, which may cancel the
        /// running loop and start a new ContinualSearch.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(IntelliSearchBox),
                                        new FrameworkPropertyMetadata(TextChanged));

        public static readonly DependencyProperty TotalResultsProperty =
            DependencyProperty.Register("TotalResults",
                                        typeof(int), typeof(IntelliSearchBox), new UIPropertyMetadata(0));

        public static readonly DependencyProperty CompletedWithResultsProperty =
            DependencyProperty.Register("CompletedWithResults",
                                        typeof(bool), typeof(IntelliSearchBox),
                                        new UIPropertyMetadata(false));

        /// <summary>
        /// The default of 2 is replaced in the constructor and in QuitSearch by the saved search
        /// depth. Search deeper adds 2 to it on each click.
        /// </summary>
        public static readonly DependencyProperty DeepLevelProperty =
            DependencyProperty.Register("DeepLevel", typeof(int), typeof(IntelliSearchBox), new UIPropertyMetadata(2));

        /// <summary>
        /// The default is taken from the saved settings once, when the type is initialized. Reset
        /// copies the current setting into each instance again.
        /// </summary>
        public static readonly DependencyProperty SearchOnlyFieldsAndAutoPropsProperty =
            DependencyProperty.Register("SearchOnlyFieldsAndAutoProps", typeof(bool),
                                        typeof(IntelliSearchBox),
                                        new PropertyMetadata(ElviRioSettings.Default.SearchOnlyFieldsAndAutoProps));

        public static readonly DependencyProperty SuggestionsProperty =
            DependencyProperty.Register("Suggestions", typeof(ObservableCollection<SearchSuggestion>),
                                        typeof(IntelliSearchBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SearchOrchestratorProperty =
            DependencyProperty.Register("SearchOrchestrator",
                                        typeof(ISearchOrchestrator),
                                        typeof(IntelliSearchBox),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Installed on Loaded and removed on Unloaded. Every key event it catches goes to
        /// KeyboardHookCallback.
        /// </summary>
        readonly SystemHook _keyboardHook = new SystemHook(Win32HookTypeEnum.WH_KEYBOARD);

        /// <summary>
        /// Set through ParentWindow in OnApplyTemplate. KeyboardHookCallback uses it to find the
        /// focused element and to check that the window is active.
        /// </summary>
        private Window _window = null!;

        /// <summary>
        /// Backing field of NextSearchMode: the mode picked in the combo box, which the next Search
        /// will run. CurrentSearchMode is instead the mode of the search that is actually in
        /// effect.
        /// </summary>
        public SearchMode _textOrConditional = SearchMode.TextSearch;

        SearchMode _currentSearchMode;

        /// <summary>
        /// True after the text became too short to search. Through
        /// SearchProgressAndQuitButtonVisible it hides the progress bar, the counter and the quit
        /// button.
        /// </summary>
        private bool _textChangedToInvalidSearch;

        private double _progressValue;

        /// <summary>
        /// Keeps the exact indexer whose progress event was subscribed, so the handler is removed
        /// from that same instance even if the orchestrator's indexer changes later.
        /// </summary>
        LuceneIndexer? _searcherForIndexProgressChangeEvent;

        /// <summary>
        /// Each time the node changes, RefreshEditorDependencies recomputes the item type that the
        /// condition editor completes against.
        /// </summary>
        public static readonly DependencyProperty NodeForIntelliSenseProperty =
            DependencyProperty.Register(
                                        name: nameof(NodeForIntelliSense),
                                        propertyType: typeof(WatchTreeNode),
                                        ownerType: typeof(IntelliSearchBox),
                                        typeMetadata: new PropertyMetadata(
                                                                           defaultValue: null,
                                                                           propertyChangedCallback: OnNodeForIntelliSenseChanged));

        /// <summary>
        /// A single subscription for the whole type. ObserveOnDispatcher binds delivery to the
        /// dispatcher of the thread that first touches the type, so watch tree updates run there.
        /// </summary>
        static IntelliSearchBox()
        {
            _expandHighlightWatchTreeSubject.Throttle(TimeSpan.FromMilliseconds(600)).ObserveOnDispatcher().Subscribe(HandleExpandHighlightWatchTreeEvent);
        }

        /// <summary>
        /// Reset runs before InitializeComponent. No orchestrator is bound yet at that point, so
        /// the Text change it makes returns early in TextChanged. Any failure is logged and leaves
        /// the control partly set up.
        /// </summary>
        public IntelliSearchBox()
        {
            try
            {
                Reset();
                InitializeComponent();
                // The dispatcher of the constructing thread. Every later marshal from the
                // background loop targets it.
                _dispatcher = Dispatcher.CurrentDispatcher;

                _keyboardHook.OnHookCallback += KeyboardHookCallback;
                DeepLevel = ElviRioSettings.Default.SearchDepth;
                Loaded += IntelliSearchBox_Loaded;
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }


        /// <summary>
        /// Returns the control to an idle text-search state: no active mode, default colors, empty
        /// text and completion disabled.
        /// </summary>
        internal void Reset()
        {
            try
            {
                CurrentSearchMode = SearchMode.None;
                CompletedWithResults = false;
                SearchOnlyFieldsAndAutoProps = ElviRioSettings.Default.SearchOnlyFieldsAndAutoProps;
                SearchBoxBorder = _defaultBorderBrush;

                SearchBoxForeground = _defaultForeground;
                // Stops any running loop before the text is cleared, so the old query does not
                // keep updating counts.
                CancelContinualSearch();
                Text = "";

                // UpdateCompletionStrategyOfEditor reads NextSearchMode, so it must come after
                // this assignment.
                NextSearchMode = SearchMode.TextSearch;
                UpdateCompletionStrategyOfEditor();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Finds the common item type of the node's values and exposes it to the condition editor
        /// as a single NodeToFilter dependency, shown in C# error-message format. When no common
        /// type is found, the previous dependencies are kept, but the change is still raised.
        /// </summary>
        public void RefreshEditorDependencies()
        {
            var itemsCommonBaseClass = NodeForIntelliSense.GetValuesCommonBaseClass();
            var commonType = itemsCommonBaseClass.GetTypesOfItemsInIEnumerable();
            if (commonType != null)
            {
                CollectionItemType = commonType.Name;

                _editorDependencies = new EditorDependencies()
                {
                    Items = new EditorDependenciesCollection()
                    {
                        new EditorDependency()
                        {
                            Key = "NodeToFilter",
                            Value = commonType.ToDisplayString(Microsoft.CodeAnalysis.SymbolDisplayFormat.CSharpErrorMessageFormat),
                        }
                    }
                };
            }

            // Raised on every call, so bindings re-read the dependencies even when nothing was
            // replaced.
            RaisePropertyChanged(nameof(EditorDependencies));
        }

        public void CancelContinualSearch()
        {
            // Only signals the token. The loop notices it after its current orchestrator search
            // returns.
            _continualSearchCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// On load, wires Enter handling, snapshots the orchestrator, installs the keyboard hook,
        /// and optionally switches to conditional mode.
        /// </summary>
        private void IntelliSearchBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SubscribeToEditorEnterKeyEvent();

                _searchOrchestrator = SearchOrchestrator;

                _keyboardHook.Hook();

                HandleAutoEnterConditionalSearch();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Selecting the conditional item raises SelectionChanged, which runs
        /// OnConditionSearchChosen. The editor is then focused after a delay.
        /// </summary>
        private void HandleAutoEnterConditionalSearch()
        {
            if (AutoEnterConditionalSearch)
            {
                foreach (var comboBoxItem in SearchModeComboBox.Items)
                {
                    if ((comboBoxItem as SearchModeSelectionViewModel).SearchMode == SearchMode.ConditionalSearch)
                    {
                        SearchModeComboBox.SelectedItem = comboBoxItem;
                        SetFocusToSearchInputAfterDelay();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Waits 350 ms on a thread-pool thread and then focuses the editor on the captured
        /// synchronization context. It must be called on the UI thread so that
        /// FromCurrentSynchronizationContext captures that thread.
        /// </summary>
        private void SetFocusToSearchInputAfterDelay()
        {
            var delayTaks = Task.Run(() => 
            {
                Thread.Sleep(350);
            });

            delayTaks.ContinueWith((t) =>
            {
                SearchInputControl.SetFocus();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Listens to the editor's IntelliSense session events rather than plain key events, so
        /// OnEnterKeyDown can tell whether a completion list was open when Enter arrived.
        /// </summary>
        private void SubscribeToEditorEnterKeyEvent()
        {
            var editorTextView = SearchInputControl.TextView;

            _enterKeySubscription?.Dispose();
            _enterKeySubscription = editorTextView.GetIntellisenseSessionEvents()
                .Where(eventData => eventData.EventKind == IntellisenseSessionEventData.Kind.PreviewKeyDown && eventData.Key == Key.Return)
                .Subscribe(OnEnterKeyDown);
        }

        private IDisposable? _enterKeySubscription;

        /// <summary>
        /// Set when an Enter arrives while a completion session is open. The next Enter event is
        /// then ignored once and the flag is cleared, so only a later Enter can start a search.
        /// </summary>
        bool _sessionWasActiveOnPreview;

        private void OnEnterKeyDown(IntellisenseSessionEventData ed)
        {
            if (_sessionWasActiveOnPreview)
            {
                _sessionWasActiveOnPreview = false;
                return;
            }

            if (ed.HasActiveCompletionSession)
            {
                _sessionWasActiveOnPreview = true;
                return;
            }

            // Enter searches only when there is work to do: nothing is indexed yet, a new search
            // is forced, no search is active, or conditional mode is chosen. After a text search
            // has finished on an existing index, Enter is left unhandled.
            if (!SearchOrchestrator.IsIndexed
                || _forceNewSearch
                || CurrentSearchMode == SearchMode.None
                || NextSearchMode == SearchMode.ConditionalSearch)
            {
                Search();
                ed.Handled = true;
            }
        }

        /// <summary>
        /// Ignores reports that arrive after indexing ended, so a late event cannot move the bar
        /// away from the 100 that FinishSearching set.
        /// </summary>
        private void OnIndexProgressValueChanged(double newProgress)
        {
            if (_searchOrchestrator.Searcher.Indexer.IsInIndexingProgress)
            {
                ProgressValue = Math.Max(MIN_PROGRESS_BAR_VALUE, newProgress);
            }
        }

        /// <summary>
        /// Sends a printable keystroke into the search editor when neither the editor nor another
        /// text input has focus and the host window is active. Any exception is logged rather than
        /// allowed to escape the hook.
        /// </summary>
        private void KeyboardHookCallback(object sender, HookProcArgs hookProcArgs)
        {
            try
            {
                if (SearchInputControl == null || SearchInputControl.TextView.VisualElement.IsFocused)
                {
                    return;
                }

                var focusedElement = FocusManager.GetFocusedElement(_window);

                if (focusedElement is IWpfTextView || focusedElement is TextBox)
                {
                    return;
                }

                if (!_window.IsActive)
                {
                    return;
                }

                // The character comes from the virtual-key code together with the masked lParam
                // bits, which are passed on as the scan code.
                int vKey = (int)hookProcArgs.WParam;
                int scanCode = (int)hookProcArgs.LParam & 0xff0000;
                char ch = NativeMethods.ToAscii(vKey, scanCode);

                var key = KeyInterop.KeyFromVirtualKey(vKey);

                // Arrow keys and Enter keep their normal effect on whatever has focus.
                if (key == Key.Down
                    || key == Key.Up
                    || key == Key.Left
                    || key == Key.Right
                    || key == Key.Return)
                {
                    return;
                }

                // The range '!' to '~' covers printable ASCII without the space, so the space and
                // control characters never move focus to the search box.
                if (char.IsLetterOrDigit(ch) || (ch >= '!' && ch <= '~'))
                {
                    hookProcArgs.Handled = true;
                    SearchInputControl.SetFocus();
                    SearchInputControl.MoveCaretToEnd();
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        public EditorContentType EditorSpecification
        {
            get { return FilterCreationEditorCSharpType.Instance; }
        }

        /// <summary>
        /// Null until a node with a common item type has been assigned.
        /// </summary>
        private EditorDependencies? _editorDependencies = null!;
        public EditorDependencies? EditorDependencies { get { return _editorDependencies; } }

        /// <summary>
        /// The single entry point for a search. It closes the suggestion and no-results popups and
        /// stops any polling loop, then runs either the conditional filter or a text search.
        /// </summary>
        void Search()
        {
            AutoSuggestPopup.IsOpen = false;
            CloseNoResultsFoundPopup();
            CancelContinualSearch();
            TextChangedToInvalidSearch = false;

            if (NextSearchMode == SearchMode.ConditionalSearch)
            {
                DoConditionalSearch();
            }
            else
            {
                // An index already exists and no rebuild is forced, so results are counted over it
                // without a new serialization.
                if (SearchOrchestrator.IsIndexed && !_forceNewSearch)
                {
                    FinishSearching(true);
                }
                else
                {
                    ProgressValue = MIN_PROGRESS_BAR_VALUE;
                    // The last argument asks the orchestrator to reuse the index when the search
                    // kind has not changed. A false return means the search did not start, and the
                    // box goes back to idle.
                    if (!SearchOrchestrator.SearchWithSerialization(Text, DeepLevel, SearchOnlyFieldsAndAutoProps, _currentSearchType == _lastSearchType && !_forceNewSearch))
                    {
                        QuitSearch(false);
                        return;
                    }

                    // Recorded so that the next search that is not forced and has the same kind
                    // can reuse this index.
                    _lastSearchType = _currentSearchType;

                    CurrentSearchMode = SearchMode.TextSearch;

                    // If indexing goes on in the background, the handler first unsubscribes and
                    // then subscribes to progress, so it is attached exactly once.
                    // ContinualSearch(false) then polls and finishes the search when indexing
                    // ends. Otherwise the search finishes at once.
                    if (SearchOrchestrator.Searcher.Indexer.IsInIndexingProgress)
                    {
                        UnregisterIndexerFromProgressChangeEvent();
                        RegisterIndexerFromProgressChangeEvent();
                        ContinualSearch(false);
                    }
                    else
                    {
                        FinishSearching(true);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the typed condition over the items. If the same condition is already applied,
        /// nothing happens. On failure the errors popup opens and the mode stays unchanged.
        /// </summary>
        private void DoConditionalSearch()
        {
            if (CurrentSearchMode == SearchMode.ConditionalSearch && Text == _currentSearchText)
            {
                return;
            }

            var result = SearchOrchestrator.DoConditionalSearch(Text);
            _currentSearchText = Text;
            if (result.Success)
            {
                // Results are one boolean per item, and only matches are counted. For example,
                // true, false, true gives 2 results, and SearchIndex becomes 1.
                var resultsCount = SearchOrchestrator.ConditionalSearchResults.Count(el => el);
                UpdateSearchIndexes(resultsCount);
                CompletedWithResults = true;
                CurrentSearchMode = SearchMode.ConditionalSearch;
                SearchOrchestrator.IsSearchCompleted = true;
            }
            else
            {
                CompletedWithResults = false;
                ConditionalSearchErrors = result.Errors;
                ConditionalSearchErrorPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// Must be paired with UnregisterIndexerFromProgressChangeEvent, which Search calls first
        /// and Unloaded calls last.
        /// </summary>
        private void RegisterIndexerFromProgressChangeEvent()
        {
            _searcherForIndexProgressChangeEvent = SearchOrchestrator.Searcher.Indexer;
            _searcherForIndexProgressChangeEvent.IndexProgressValueChanged += OnIndexProgressValueChanged;
        }

        private void UnregisterIndexerFromProgressChangeEvent()
        {
            if (_searcherForIndexProgressChangeEvent != null)
            {
                _searcherForIndexProgressChangeEvent.IndexProgressValueChanged -= OnIndexProgressValueChanged;
                _searcherForIndexProgressChangeEvent = null;
            }
        }

        /// <summary>
        /// Ends a text search. With doAdditionalSearch it searches, updates the watch tree and
        /// takes the count from that search. Without it, it keeps the count the polling loop
        /// already set. It then marks the orchestrator done, fills the bar, and can show the
        /// no-results popup and the fields-only hint.
        /// </summary>
        private void FinishSearching(bool doAdditionalSearch, bool showNoResultsPopupIfNeeded = true)
        {
            _forceNewSearch = false;
            CurrentSearchMode = SearchMode.TextSearch;
            if (doAdditionalSearch)
            {
                UpdateSearchIndexes(SearchOrchestrator.SearchAndUpdateWatchTree(Text, true));
            }

            SearchOrchestrator.IsSearchCompleted = true;
            CompletedWithResults = TotalResults > 0;
            ProgressValue = 100;

            if (TotalResults == 0 && showNoResultsPopupIfNeeded)
            {
                NoResultsFoundPopup.IsOpen = true;
            }

            OpenSearchOnlyFieldsAndAutoPropsPopup();
        }

        /// <summary>
        /// The fields-only hint appears only when the control is loaded, the toggle is checked and
        /// the no-results popup is closed, so the two popups never stack.
        /// </summary>
        private void OpenSearchOnlyFieldsAndAutoPropsPopup()
        {
            if (IsLoaded)
            {
                if (SearchOnlyFieldsAndAutoPropsToggle.IsChecked.Value)
                {
                    if (NoResultsFoundPopup?.IsOpen == false)
                    {
                        SearchOnlyFieldsAndAutoPropsInfoPopup.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a background loop that searches the current text, sleeps, and repeats until a
        /// pass that began after indexing ended, or until it is cancelled or the orchestrator
        /// closes the search. Each pass marshals its UI updates synchronously. fromTextChanged
        /// selects typing behaviour: suggestions, colored counts, and no no-results popup.
        /// </summary>
        private void ContinualSearch(bool fromTextChanged)
        {
            if(SearchOrchestrator.Searcher == null)
            {
                return;
            }

            // Callers must cancel the previous token source first, since this replaces the only
            // reference to it.
            _continualSearchCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _continualSearchCancellationTokenSource.Token;
            _searchOrchestrator = SearchOrchestrator;
            _currentSearchText = Text;
            _watchTreeExpandedAtLeastOnceDuringContinualSearch = false;
            // Captured now, so a suggestion pick freezes only the loop that its own text change
            // started.
            var freezeAutosuggest = _freezeAutosuggest;
            // Written inside the UI-thread callback. Because InvokeIfRequired waits for that
            // callback, the loop sees the change on its very next iteration.
            bool finishedContinualSearch = false;

            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    if (finishedContinualSearch)
                    {
                        return;
                    }

                    // Read before searching. A false value therefore means this pass ran over a
                    // complete index. If indexing ends during the pass, one more pass follows.
                    var isInIndexingProgress = _searchOrchestrator.Searcher.Indexer.IsInIndexingProgress;

                    var docs = _searchOrchestrator.Search(_currentSearchText);

                    // A cancelled or closed search exits before touching the UI, so stale results
                    // never overwrite newer ones.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (_searchOrchestrator.IsSearchClosed)
                    {
                        return;
                    }

                    InvokeIfRequired(() =>
                    {
                        // Only typing-driven loops refresh suggestions, and not while a chosen
                        // suggestion is being applied.
                        if (fromTextChanged && !freezeAutosuggest)
                        {
                            var suggestions = _searchOrchestrator.Searcher.GetSuggestionsAfterSearch(_currentSearchText, docs);
                            Suggestions = new ObservableCollection<SearchSuggestion>(suggestions);
                            if(AutoSuggestPopup != null)
                            {
                                AutoSuggestPopup.IsOpen = Suggestions.Count > 0;
                            }
                        }

                        // The watch tree expansion is pushed once per loop, on the first pass that
                        // finds hits. The throttled subject then merges the pushes from different
                        // loops.
                        if (CurrentSearchMode == SearchMode.TextSearch && docs.Length > 0 && !_watchTreeExpandedAtLeastOnceDuringContinualSearch)
                        {
                            _watchTreeExpandedAtLeastOnceDuringContinualSearch = true;
                            _expandHighlightWatchTreeSubject.OnNext((_searchOrchestrator,_searchOrchestrator.IsSearchCompleted, docs.Length));
                        }

                        if (CurrentSearchMode == SearchMode.TextSearch)
                        {
                            UpdateSearchIndexes(docs.Length, fromTextChanged);
                        }

                        // Indexing had already ended when this pass began, so this is the final
                        // pass.
                        if (!isInIndexingProgress)
                        {
                            finishedContinualSearch = true;

                            ProgressValue = 100;
                            SearchOrchestrator.IsSearchCompleted = true;

                            // A loop started by Search always finishes the search. A typing loop
                            // finishes it only if a text search is active, and then never shows
                            // the no-results popup.
                            if (!fromTextChanged || CurrentSearchMode == SearchMode.TextSearch)
                            {
                                FinishSearching(false, !fromTextChanged);
                            } 
                        }
                    });

                    // Poll interval between passes while indexing runs.
                    Thread.Sleep(GetLameSuggestionTimeout);
                }
            });
        }

        /// <summary>
        /// Sets the count and selects the first result when there is any; otherwise the index is 0.
        /// With setColors the box turns red on zero results. Without it, the default colors are
        /// restored. SearchIndex only notifies the orchestrator when its value actually changes.
        /// </summary>
        private void UpdateSearchIndexes(int totalResults, bool setColors = true)
        {
            TotalResults = totalResults;
            SearchIndex = TotalResults > 0 ? 1 : 0;


            if (setColors)
            {
                SetForegroundBackground();
            }
            else
            {
                SearchBoxBorder = _defaultBorderBrush;
                SearchBoxForeground = _defaultForeground;
            }
        }

        /// <summary>
        /// Closes the orchestrator's search and resets mode, text, counts, depth and popups. It
        /// does nothing before an orchestrator is bound.
        /// </summary>
        public void QuitSearch(bool setSearchIndex = true)
        {
            if (SearchOrchestrator == null)
            {
                return;
            }
            SearchOrchestrator.QuitSearch(false);

            CurrentSearchMode = SearchMode.None;
            // Resets the text to the start text of the chosen mode, which runs TextChanged again.
            UpdateTextForSearchStart();
            UpdateSearchIndexes(0, false);

            CompletedWithResults = false;
            DeepLevel = ElviRioSettings.Default.SearchDepth;
            ClosePopups(true);
        }

        /// <summary>
        /// Runs on every Text change. In text mode it either marks the query as too short and
        /// clears counts and suggestions, or it replaces the polling loop with a new typing-driven
        /// one.
        /// </summary>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var intelliSearchBox = (IntelliSearchBox)d;
                var text = e.NewValue?.ToString();
                // Ignored until an orchestrator is bound, and for null text.
                if (intelliSearchBox.SearchOrchestrator == null || text == null)
                {
                    return;

                }

                // Leaves the suggestion popup open, since the new loop will refresh it.
                intelliSearchBox?.ClosePopups(false);

                // A condition is only evaluated when Enter is pressed or the Search button is
                // clicked, never while typing.
                if(intelliSearchBox.NextSearchMode == SearchMode.ConditionalSearch)
                {
                    return;
                }

                var suggestionPopup = intelliSearchBox.AutoSuggestPopup;

                // With the threshold of 2, "ab" is too short and "abc" starts a search.
                var invalidSearch = !intelliSearchBox.IsLengthValidForSearch(text.Length);

                if (invalidSearch)
                {

                    intelliSearchBox.CancelContinualSearch();
                    intelliSearchBox.UpdateSearchIndexes(0, false);
                    if(suggestionPopup != null)
                    {
                        suggestionPopup.IsOpen = false;

                    }
                    intelliSearchBox.TextChangedToInvalidSearch = true;
                    return;
                }

                intelliSearchBox.TextChangedToInvalidSearch = false;

                // Cancels first so that only one loop polls at a time.
                intelliSearchBox.CancelContinualSearch();
                intelliSearchBox.ContinualSearch(true);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Reset at the start of each loop, so each loop pushes to the expansion subject at most
        /// once.
        /// </summary>
        bool _watchTreeExpandedAtLeastOnceDuringContinualSearch;

        private class TectChangedData
        {
            public IntelliSearchBox ThisObject { get; set; }
            public ISearchOrchestrator SearchOrchestrator { get; set; }
            public string Query { get; set; }
        }

        /// <summary>
        /// Runs on the dispatcher after the throttle. Failures are logged without showing the error
        /// notification UI.
        /// </summary>
        private static void HandleExpandHighlightWatchTreeEvent((ISearchOrchestrator searchOrchestrator, bool isSearchComplete, int docsLength) data)
        {
            try
            {
                data.searchOrchestrator.ExpandHighlightAndUpdateTotalResultsInWatchTree(data.isSearchComplete,data.docsLength);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while trying to highlight Watch Tree with search results.", exception);
            }
        }

        /// <summary>
        /// All hint and error popups close. The suggestion list stays open unless
        /// closeAutosuggestPopup is true.
        /// </summary>
        private void ClosePopups(bool closeAutosuggestPopup)
        {
            CloseNoResultsFoundPopup();
            ConditionalSearchExplanationPopup.IsOpen = false;
            CloseSearchOnlyFieldsAndAutoPropsPopup();
            ConditionalSearchErrorPopup.IsOpen = false;
            if (closeAutosuggestPopup)
            {
                AutoSuggestPopup.IsOpen = false;
            }

        }

        private void CloseNoResultsFoundPopup()
        {
            NoResultsFoundPopup.IsOpen = false;
        }

        private void CloseSearchOnlyFieldsAndAutoPropsPopup()
        {
            SearchOnlyFieldsAndAutoPropsInfoPopup.IsOpen = false;
        }

        /// <summary>
        /// Up and Down move the suggestion selection but stay unhandled. Escape quits an active
        /// search and is marked handled.
        /// </summary>
        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = false;
                if (e.Key == Key.Down)
                {
                    MoveAutosuggestSelection(true);
                }
                else if (e.Key == Key.Up)
                {
                    MoveAutosuggestSelection(false);
                }
                else if (e.Key == Key.Escape && CurrentSearchMode != SearchMode.None)
                {
                    QuitSearch();
                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Moves the selection in the suggestion list with wrap-around. It expects the popup child
        /// to be a Grid holding exactly one ListBox. With 3 items, Up from index 0 gives (0 - 1 +
        /// 3) % 3 = 2. With nothing selected, Down selects the first item and Up does nothing. Each
        /// move copies the suggestion into Text without searching.
        /// </summary>
        private void MoveAutosuggestSelection(bool moveNext)
        {
            if (AutoSuggestPopup == null || AutoSuggestPopup.IsOpen == false)
            {
                return;
            }
            var listBox = AutoSuggestPopup?.Child as Grid;
            var lb = listBox.Children.OfType<ListBox>().Single();
            if (lb.Items.Count > 0)
            {
                if (lb.SelectedItem == null)
                {
                    if (moveNext)
                    {
                        lb.SelectedIndex = 0;
                        SetQueryToSelectedSuggestion(lb, false);
                    }
                }
                else
                {
                    var i = moveNext ? 1 : -1;
                    lb.SelectedIndex = (lb.SelectedIndex + i + lb.Items.Count)%lb.Items.Count;
                    SetQueryToSelectedSuggestion(lb, false);
                }
            }
        }

        /// <summary>
        /// Wired to the suggestion list's MouseUp. A left-button release applies the selected
        /// suggestion and searches.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }

                SetQueryToSelectedSuggestion(sender, true);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Enter on a selected suggestion applies it and searches. F3 during a text search is
        /// marked handled so it goes no further.
        /// </summary>
        private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    if ((sender as ListBox)?.SelectedItem != null)
                    {
                        SetQueryToSelectedSuggestion(sender, true);
                        e.Handled = true;
                    }
                }

                if (e.Key == Key.F3 && CurrentSearchMode == SearchMode.TextSearch)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        private void SearchButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void QuitSearchButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                QuitSearch();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IncreaseSearchIndex();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void PrevButton_OnClick(object sender, RoutedEventArgs e)
        {
            DecreaseSearchIndex();
        }

        /// <summary>
        /// Each click adds 2 to the depth (2, then 4, then 6) and forces a new index of kind
        /// Deeper. QuitSearch restores the saved depth. Empty text is ignored.
        /// </summary>
        private void SearchDeeperButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Text.Length <= 0)
                {
                    return;
                }

                DeepLevel += 2;
                _forceNewSearch = true;
                _currentSearchType = SearchType.Deeper;
                Search();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Saves the new state and forces a new index of the matching kind. WPF raises Checked or
        /// Unchecked before Click, so SearchOnlyFieldsAndAutoProps is already updated when Search
        /// reads it.
        /// </summary>
        private void SearchOnlyFieldsAndAutoPropsToggle_Clicked(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle?.IsChecked == null)
            {
                return;
            }

            ElviRioSettings.Default.SearchOnlyFieldsAndAutoProps = toggle.IsChecked.Value;
            _forceNewSearch = true;
            _currentSearchType = toggle.IsChecked.Value ? SearchType.OnlyFieldsAndAutoProps : SearchType.Regular;

            // Reruns only during an active text search. Otherwise the forced flag waits for the
            // next search.
            if (CurrentSearchMode == SearchMode.TextSearch)
            {
                Search();
            }
        }

        /// <summary>
        /// The toggle's IsChecked binding is one-way, so this handler copies the new state back
        /// into the property.
        /// </summary>
        private void SearchOnlyFieldsAndAutoPropsToggle_OnCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle?.IsChecked == null)
            {
                return;
            }

            SearchOnlyFieldsAndAutoProps = toggle.IsChecked.Value;
            OpenSearchOnlyFieldsAndAutoPropsPopup();
        }

        /// <summary>
        /// Starts a light index for suggestions the first time the editor gets focus in text mode.
        /// The work is deferred at background priority and runs only while the debugger is in break
        /// mode.
        /// </summary>
        private void Editor_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (SearchOrchestrator.IsIndexedForLameSuggestions)
            {
                return;
            }

            if (NextSearchMode == SearchMode.ConditionalSearch)
            {
                return;
            }

            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                var dbg = VisualStudioServices.DteDebugger;
                if (dbg == null || dbg.CurrentMode != EnvDTE.dbgDebugMode.dbgBreakMode)
                {
                    return;
                }

                // Recording LameIndexing as the last kind makes sure the first real search never
                // counts as the same kind. The wanted kind then follows the toggle again.
                _lastSearchType = SearchType.LameIndexing;
                SearchOrchestrator.IndexForLameSuggestions(GetLameSuggestionTimeout, SearchOnlyFieldsAndAutoProps);
                _currentSearchType = SearchOnlyFieldsAndAutoProps ? SearchType.OnlyFieldsAndAutoProps : SearchType.Regular;

            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Applies the selected list item as the query and counts its results, then optionally runs
        /// Search and returns focus to the editor. The finally block clears the freeze flag even if
        /// something throws.
        /// </summary>
        private void SetQueryToSelectedSuggestion(object sender, bool search)
        {
            try
            {
                _freezeAutosuggest = true;

                var suggestion = (SearchSuggestion)((ListBox)sender).SelectedItem;
                var query = suggestion.Suggestion;
                // Runs TextChanged, whose new loop captures the frozen flag and so leaves the
                // suggestion list alone.
                Text = query;
                UpdateSearchIndexes(SearchOrchestrator.SearchAndCountResults(Text));
                if (search)
                {
                    Search();
                }

                SearchInputControl.Focus();
                SearchInputControl.MoveCaretToEnd();
            }
            finally
            {
                _freezeAutosuggest = false;
            }
        }

        /// <summary>
        /// Fires only when the value actually changes, and passes both positions so the
        /// orchestrator can move the highlight.
        /// </summary>
        private static void OnSearchIndexChanged(DependencyObject dependencyObject,
                                                 DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var searchBox = (IntelliSearchBox)dependencyObject;
            var newIndex = (int)dependencyPropertyChangedEventArgs.NewValue;
            var oldIndex = (int)dependencyPropertyChangedEventArgs.OldValue;
            searchBox.SearchOrchestrator.UpdateSearchIndex(newIndex, oldIndex);
        }

        /// <summary>
        /// Moves to the next result with wrap-around, so 5 of 5 goes to 1. It does nothing when
        /// there are no results.
        /// </summary>
        public void IncreaseSearchIndex()
        {
            if (TotalResults < 1)
            {
                return;
            }

            AutoSuggestPopup.IsOpen = false;

            if (SearchIndex == TotalResults)
            {
                SearchIndex = 1;
            }
            else
            {
                SearchIndex++;
            }
        }

        /// <summary>
        /// Moves to the previous result with wrap-around, so 1 goes to TotalResults. It does
        /// nothing when there are no results.
        /// </summary>
        public void DecreaseSearchIndex()
        {
            if (TotalResults < 1)
            {
                return;
            }

            AutoSuggestPopup.IsOpen = false;

            if (SearchIndex == 1)
            {
                SearchIndex = TotalResults;
            }
            else
            {
                SearchIndex--;
            }
        }

        private bool IsLengthValidForSearch(int? length)
        {
            return length.HasValue && length.Value > _textLengthToStartSeggest;
        }

        /// <summary>
        /// Red means the counted search found nothing. Any positive count restores the default
        /// brushes.
        /// </summary>
        private void SetForegroundBackground()
        {
            if (TotalResults <= 0)
            {
                SearchBoxBorder = _redBrush;
                SearchBoxForeground = _redBrush;
            }
            else
            {
                SearchBoxBorder = _defaultBorderBrush;
                SearchBoxForeground = _defaultForeground;
            }
        }

        /// <summary>
        /// Removes the hook, saves the settings including the toggle state, closes the
        /// orchestrator's search and detaches the progress handler.
        /// </summary>
        private void IntelliSearchBox_OnUnloaded(object sender, RoutedEventArgs e)
        {
            _keyboardHook.Unhook();
            ElviRioSettings.Default.Save();
            SearchOrchestrator?.QuitSearch(true);
            UnregisterIndexerFromProgressChangeEvent();
        }

        /// <summary>
        /// Captures the host window for the keyboard hook once the template is applied, and
        /// attaches the popup placement callbacks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            ParentWindow = Window.GetWindow(SearchInputControl);
            SetCustomPlacementCallbacks();
        }

        /// <summary>
        /// Every popup opens below the input border. The suggestion list is placed with
        /// HorizontalPlacement.Right, the hint and error popups with HorizontalPlacement.Center.
        /// </summary>
        private void SetCustomPlacementCallbacks()
        {
            NoResultsFoundPopup.CustomPopupPlacementCallback += (Size popupSize, Size targetSize, Point offset)
                => OnCustomPopupPlacement(popupSize, targetSize, offset, HorizontalPlacement.Center);

            SearchOnlyFieldsAndAutoPropsInfoPopup.CustomPopupPlacementCallback += (Size popupSize, Size targetSize, Point offset)
                => OnCustomPopupPlacement(popupSize, targetSize, offset, HorizontalPlacement.Center);

            ConditionalSearchExplanationPopup.CustomPopupPlacementCallback += (Size popupSize, Size targetSize, Point offset)
                => OnCustomPopupPlacement(popupSize, targetSize, offset, HorizontalPlacement.Center);

            ConditionalSearchErrorPopup.CustomPopupPlacementCallback += (Size popupSize, Size targetSize, Point offset)
                => OnCustomPopupPlacement(popupSize, targetSize, offset, HorizontalPlacement.Center);

            AutoSuggestPopup.CustomPopupPlacementCallback += (Size popupSize, Size targetSize, Point offset)
                => OnCustomPopupPlacement(popupSize, targetSize, offset, HorizontalPlacement.Right);
        }

        private CustomPopupPlacement[] OnCustomPopupPlacement(
            Size popupSize, Size targetSize, Point offset, HorizontalPlacement horizontalPlacement)
        {
            return PopupPlacement.PlacePopup(
                                             popupSize, targetSize, offset,
                                             VerticalPlacement.Bottom,
                                             horizontalPlacement);
        }

        /// <summary>
        /// Posts the action to the UI thread without waiting, or runs it inline when already on
        /// that thread.
        /// </summary>
        public void BeginInvokeIfRequired(Action action)
        {
            if (Thread.CurrentThread != _dispatcher.Thread)
            {
                _dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Blocks the caller until the UI thread has run the action. ContinualSearch depends on
        /// this so that its finished flag is set before the next iteration.
        /// </summary>
        public void InvokeIfRequired(Action action)
        {
            if (Thread.CurrentThread != _dispatcher.Thread)
            {
                _dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public bool IsCollection
        {
            get { return (bool)GetValue(IsCollectionProperty); }
            set { SetValue(IsCollectionProperty, value); }
        }

        public bool AutoEnterConditionalSearch
        {
            get { return (bool)GetValue(AutoEnterConditionalSearchProperty); }
            set { SetValue(AutoEnterConditionalSearchProperty, value); }
        }

        public Brush SearchBoxForeground
        {
            get { return (Brush)GetValue(SearchBoxForegroundProperty); }
            set { SetValue(SearchBoxForegroundProperty, value); }
        }

        public Brush SearchBoxBorder
        {
            get { return (Brush)GetValue(SearchBoxBorderProperty); }
            set { SetValue(SearchBoxBorderProperty, value); }
        }

        public int SearchIndex
        {
            get { return (int)GetValue(SearchIndexProperty); }
            set { SetValue(SearchIndexProperty, value); }
        }

        public string? Text
        {
            get { return (string?)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int TotalResults
        {
            get { return (int)GetValue(TotalResultsProperty); }
            set { SetValue(TotalResultsProperty, value); }
        }

        public bool CompletedWithResults
        {
            get { return (bool)GetValue(CompletedWithResultsProperty); }
            set { SetValue(CompletedWithResultsProperty, value); }
        }

        public int DeepLevel
        {
            get { return (int)GetValue(DeepLevelProperty); }
            set { SetValue(DeepLevelProperty, value); }
        }

        public bool SearchOnlyFieldsAndAutoProps
        {
            get { return (bool)GetValue(SearchOnlyFieldsAndAutoPropsProperty); }
            set { SetValue(SearchOnlyFieldsAndAutoPropsProperty, value); }
        }

        public ObservableCollection<SearchSuggestion> Suggestions
        {
            get { return (ObservableCollection<SearchSuggestion>)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        public ISearchOrchestrator SearchOrchestrator
        {
            get { return (ISearchOrchestrator)GetValue(SearchOrchestratorProperty); }
            set { SetValue(SearchOrchestratorProperty, value); }
        }

        public Window ParentWindow
        {
            get { return _window; }
            set
            {
                _window = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// ProgressValue and the visibility flag both depend on the mode, so both are raised
        /// whenever the mode changes.
        /// </summary>
        public SearchMode CurrentSearchMode
        {
            get { return _currentSearchMode; }
            set
            {
                if (value == _currentSearchMode)
                {
                    return;
                }

                _currentSearchMode = value;

                RaisePropertyChanged(nameof(SearchProgressAndQuitButtonVisible));
                RaisePropertyChanged(nameof(ProgressValue));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raises a change only for a new value. The editor completion and TextChanged both read
        /// it.
        /// </summary>
        public SearchMode NextSearchMode
        {
            get { return _textOrConditional; }
            set
            {
                if (value == _textOrConditional)
                {
                    return;
                }

                _textOrConditional = value;
                RaisePropertyChanged();
            }
        }

        public bool TextChangedToInvalidSearch
        {
            get { return _textChangedToInvalidSearch; }
            set
            {
                if (value == _textChangedToInvalidSearch)
                {
                    return;
                }

                _textChangedToInvalidSearch = value;
                RaisePropertyChanged(nameof(SearchProgressAndQuitButtonVisible));
            }
        }

        /// <summary>
        /// True only while a search is active and the text is long enough to search.
        /// </summary>
        public bool SearchProgressAndQuitButtonVisible
        {
            get
            {
                if (CurrentSearchMode == SearchMode.None)
                {
                    return false;
                }

                if (TextChangedToInvalidSearch)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Read from the orchestrator on each access. This class never raises a change notification
        /// for it.
        /// </summary>
        public bool SuggestResultCountVisibility
        {
            get
            {
                return SearchOrchestrator.IsIndexed;
            }
        }

        /// <summary>
        /// Reports 100 outside a text search, so the bar is full in conditional mode. The setter
        /// stores the raw value and notifies only on change.
        /// </summary>
        public double ProgressValue
        {
            get
            {
                if (CurrentSearchMode != SearchMode.TextSearch)
                {
                    return 100;
                }
                return _progressValue;
            }
            set
            {
                if (value == _progressValue)
                {
                    return;
                }

                _progressValue = value;
                RaisePropertyChanged();
            }
        }

        public WatchTreeNode? NodeForIntelliSense
        {
            get { return (WatchTreeNode?)GetValue(NodeForIntelliSenseProperty); }
            set { SetValue(NodeForIntelliSenseProperty, value); }
        }

        private static void OnNodeForIntelliSenseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as IntelliSearchBox)!).RefreshEditorDependencies();
        }

        public string? _collectionItemType = null!;

        public string? CollectionItemType
        {
            get
            {
                return _collectionItemType;
            }
            set
            {
                if (value != _collectionItemType)
                {
                    _collectionItemType = value;
                    RaisePropertyChanged();
                }
            }
        }

        RichText[] _conditionalSearchErrors = null!;

        /// <summary>
        /// Filled by a failed conditional search and shown in the error popup.
        /// </summary>
        public RichText[] ConditionalSearchErrors
        {
            get
            {
                return _conditionalSearchErrors;
            }
            set
            {
                if (value != _conditionalSearchErrors)
                {
                    _conditionalSearchErrors = value;
                    RaisePropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = null!;
        /// <summary>
        /// With no argument, the caller's member name is used.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Switches to text mode by clearing the text and turning off condition completion.
        /// </summary>
        void OnTextSearchChosen()
        {
            NextSearchMode = SearchMode.TextSearch;
            UpdateTextForSearchStart();
            SearchInputControl?.SetFocus();
            UpdateCompletionStrategyOfEditor();
        }

        /// <summary>
        /// Switches to conditional mode. It seeds the text with the "[obj]" template, replaces the
        /// open popups with the explanation popup and turns on completion.
        /// </summary>
        void OnConditionSearchChosen()
        {
            NextSearchMode = SearchMode.ConditionalSearch;
            UpdateTextForSearchStart();
            ClosePopups(true);
            ConditionalSearchExplanationPopup.IsOpen = true;
            SearchInputControl?.SetFocus();
            UpdateCompletionStrategyOfEditor();
        }

        /// <summary>
        /// Setting Text runs TextChanged. In conditional mode it returns early, and in text mode
        /// the empty string counts as too short.
        /// </summary>
        private void UpdateTextForSearchStart()
        {
            if (NextSearchMode == SearchMode.ConditionalSearch)
            {
                Text = "[obj]";
            }
            else
            {
                Text = string.Empty;
            }
        }

        void OnSearchModeChangeClick(object sender, SelectionChangedEventArgs e)
        {
            if (((sender as ComboBox).SelectedItem as SearchModeSelectionViewModel).SearchMode == SearchMode.TextSearch)
            {
                OnTextSearchChosen();
            }
            else
            {
                OnConditionSearchChosen();
            }
        }

        /// <summary>
        /// Completion in the shared filter editor strategy is turned on only for conditional mode.
        /// </summary>
        private void UpdateCompletionStrategyOfEditor()
        {
            var filterCreationCompletionSourceProvider = VisualStudioServices.ComponentModel.GetService<FilterCreationCompletionSourceProvider>();

            var filterCreationCompletionStrategy = filterCreationCompletionSourceProvider.CompletionStrategy as FilterCreationCompletionStrategy;

            filterCreationCompletionStrategy.EnableCompletion = NextSearchMode == SearchMode.ConditionalSearch;
        }

        /// <summary>
        /// Pins the first column to its current width while the mode list is open, and the close
        /// handler restores the star width.
        /// </summary>
        private void OnSearchModeDropDownOpened(object sender, EventArgs e)
        {
            var searchModeAndSearchInputColumnsWidth = SearchModeAndSearchInputColumns.ActualWidth;
            SearchModeAndSearchInputColumns.Width = new GridLength(searchModeAndSearchInputColumnsWidth);
        }

        private void OnSearchModeDropDownClosed(object sender, EventArgs e)
        {
            SearchModeAndSearchInputColumns.Width = new GridLength(1, GridUnitType.Star);
        }
    }
}
