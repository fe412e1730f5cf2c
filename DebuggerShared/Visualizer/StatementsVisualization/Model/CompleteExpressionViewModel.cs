/*
 * Backs one statement-visualization box in the debugger. It turns a StatementVisualizationResult
 * into per-expression view models keyed by syntax node and builds a SimplifyTree of BooleanVertex
 * objects from the presented values. It then keeps an active vertex that the up, down, left and
 * right commands and the mouse move around. Each move recomputes which values are displayed, which
 * vertices are painted green or red, and whether the HUD is expanded or just refreshed.
 * InitializeData must succeed before IsShown has any effect, and UpdateData needs an active vertex
 * from an earlier initialization. Clear detaches the stars-changed handlers and disposes the
 * expression view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Extensions;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model {
    public partial class CompleteExpressionViewModel : ObservableObject, ISimplifyResultViewModel {
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check, as
        /// IsInFocus and IsShown do.
        /// </summary>
        public event EventHandler<VisibilityChangedEventArgs> VisibilityChanged = (a, b) => { };
        public event EventHandler FocusChanged = (a,b) => {};

        internal UpdateSimplifyHudCommand UpdateHudCommand { get; set; }

        /// <summary>
        /// Holds the ancestors of the last vertex picked from outside this list. SetActiveVertex
        /// keeps the list while the new vertex is already in it, so GetDownNode can follow the same
        /// path back down after moving up.
        /// </summary>
        private ImmutableList<BooleanVertex> _currentPath = ImmutableList<BooleanVertex>.Empty;
        private bool _showWand = true;

        private readonly IEnumerable<IStarsChangedObserver> _starsChangedObservers;
        private readonly EvaluateSideEffectOnceContextCommand _evaluateSideEffectOnceCommand;
        private readonly UnmarkAsPureContextCommand _unmarkAsPureCommand;
        private readonly Hud.Implementation.Precognition.Commands.EvaluateNowMenuFactory
            _evaluateNowMenuFactory;
        private readonly SimplifySanitizer _simplifySanitizer;

        private SimplifyTree _graph;
        private Dictionary<SyntaxNode, ExpressionViewModel> _expressionViewModels;
        private string _disableReason;
        private bool _isEnabled;
        private bool _isShown;
        private Color _visualStudioCodeForeground;
        private bool _isExpressionDataInitialized;
        private bool? _booleanValue;
        private bool _hasUnevaluatedSideEffects;

        internal CompleteExpressionViewModel(string failureReason,
            ShowCompleteExpressionViewModelCommand expandCommand,
            UnexpandCompleteExpressionViewModelCommand unexpandCommand,
            UpdateSimplifyHudCommand updateHudCommand,
            bool isShowingPredictiveData,
            IEnumerable<IStarsChangedObserver> starsChangedObservers,
            EvaluateSideEffectOnceContextCommand evaluateSideEffectOnceCommand,
            UnmarkAsPureContextCommand unmarkAsPureCommand,
            Hud.Implementation.Precognition.Commands.EvaluateNowMenuFactory evaluateNowMenuFactory,
            ILanguageServiceFactory languageService) {
            _starsChangedObservers = starsChangedObservers;
            _evaluateSideEffectOnceCommand = evaluateSideEffectOnceCommand;
            _unmarkAsPureCommand = unmarkAsPureCommand;
            _evaluateNowMenuFactory = evaluateNowMenuFactory;
            // The sanitizer is fetched once per box and later filters the raw expression values in
            // CreateVMs.
            _simplifySanitizer = ((ILanguageServiceVersionSpecific) languageService.GetOrCreate()).GetOrCreateSimplifySanitizer();
            // The backing field is set directly so the IsInGlanceMode setter's display update does
            // not run before any graph exists.
            _isInGlanceMode = GlanceModeSettings.Default.GlanceAll;
            // UpdateHudCommand must be assigned before FailGracefully below, which executes it.
            UpdateHudCommand = updateHudCommand;
            IsShowingPredictiveData = isShowingPredictiveData;
            IsEnabled = true;
            ShouldBeAboveLine = ElviRioSettings.Default.SimplifyBoxesShouldBeAboveLine;
            // ExpandCommand and ToggleExpandedCommand are wired before a possible failure, so the
            // toggle works on a disabled box too.
            Initialize(expandCommand, unexpandCommand);
            if (failureReason != null) {
                FailGracefully(failureReason);
            }
            // These start as empty sequences so readers see no null before InitializeData fills
            // them.
            HighlightLines = Enumerable.Empty<HighlightLineViewModel>();
            ValuesPresented = Enumerable.Empty<ExpressionWithValue>();
            UnevalutedNodes = Enumerable.Empty<SyntaxNode>();
            // Each observer keeps a reference to this box until Clear removes the handler.
            foreach (var observer in _starsChangedObservers) {
                observer.StarsChanged += OnStarsChanged;
            }
        }

        public bool IsShowingPredictiveData { get; set; }
        public SyntaxNode ExpressionBeingVisualized { get; set; }
        internal BooleanVertex ActiveVertex { get; private set; }
        public int DisplayedLevels { get; private set; }
        internal IEnumerable<SyntaxNode> UnevalutedNodes { get; set; }

        internal ICommand ExpandCommand { get; set; }
        private ICommand UnexpandCommand { get; set; }
        [UsedImplicitly] public ICommand ToggleExpandedCommand { get; set; }
        public ICommand GoUpCommand { get; set; }
        public ICommand GoDownCommand { get; set; }
        public ICommand GoLeftCommand { get; set; }
        public ICommand GoRightCommand { get; set; }
        [UsedImplicitly]
        public bool HasUnevaluatedSideEffects {
            get { return _hasUnevaluatedSideEffects; }
            private set {
                // The equality check skips raising PropertyChanged when the value has not changed.
                if (value.Equals(_hasUnevaluatedSideEffects)) {
                    return;
                }
                _hasUnevaluatedSideEffects = value;
                RaisePropertyChanged("HasUnevaluatedSideEffects");
            }
        }

        [UsedImplicitly]
        public bool IsExpressionDataInitialized {
            get { return _isExpressionDataInitialized; }
            private set {
                if (value.Equals(_isExpressionDataInitialized)) {
                    return;
                }
                _isExpressionDataInitialized = value;
                RaisePropertyChanged("IsExpressionDataInitialized");
            }
        }

        [UsedImplicitly]
        public IEnumerable<HighlightLineViewModel> HighlightLines { get; set; }

        [UsedImplicitly]
        public Color VisualStudioCodeForeground {
            get { return _visualStudioCodeForeground; }
            set {
                if (value.Equals(_visualStudioCodeForeground))
                    return;
                _visualStudioCodeForeground = value;
                RaisePropertyChanged("VisualStudioCodeForeground");
            }
        }

        [UsedImplicitly]
        public bool IsEnabled {
            get { return _isEnabled; }
            set {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        private bool _isInFocus;
        public bool IsInFocus {
            get { return _isInFocus; }
            set {
                if (_isInFocus == value)
                    return;
                _isInFocus = value;
                FocusChanged(this,EventArgs.Empty);
                RaisePropertyChanged("IsInFocus");
                RaisePropertyChanged("ShouldShowNavigationInstructions");
            }
        }

        [UsedImplicitly]
        public bool ShouldShowNavigationInstructions => true;

        [UsedImplicitly]
        public string DisableReason {
            get { return _disableReason; }
            set {
                _disableReason = value;
                RaisePropertyChanged("DisableReason");
            }
        }

        [UsedImplicitly]
        public bool IsShown {
            get { return _isShown; }
            set {
                // Assignments are ignored until InitializeData or FailGracefully has marked the
                // data initialized, and while the box is disabled; FailGracefully disables first,
                // so its own IsShown = false leaves _isShown as it was.
                if (!IsExpressionDataInitialized || !IsEnabled) {
                    return;
                }

                if (_isShown == value) {
                    return;
                }

                _isShown = value;
                // On showing, focus is taken and the first vertex that will draw boxes becomes
                // active; the HUD is then expanded.
                if (_isShown) {
                    SafeDebuggerShared.Services.Telemetries.CompositeTelemetryService.Instance
                        .TrackAction(SafeDebuggerShared.Services.Telemetries.TelemetryAction.FeatureStatementVisualizaion);
                    IsInFocus = true;
                    SetActiveVertex(FirstVertexWhichWillShowBoxes());
                    ShowOrUpdateHUD();
                }
                else {
                    IsInFocus = false;
                    // On hiding, the active vertex goes back to the root; with _isShown now false,
                    // SetActiveVertex runs UpdateHudCommand instead of ExpandCommand.
                    SetActiveVertex(BooleanGraph.GetRoot());
                }
                RaisePropertyChanged("IsShown");
                // Minimalist style depends on _isShown, so it is recomputed after every change.
                UpdateMinimalistStyleOfSubExpressions();
                VisibilityChanged(this, new VisibilityChangedEventArgs(value));
            }
        }

        private void UpdateMinimalistStyleOfSubExpressions()
        {
            // The guard matters because _expressionViewModels stays null until InitializeViewModel
            // has run.
            if (_isExpressionDataInitialized && _isEnabled)                        
                _expressionViewModels.Values.ForEach(e => e.UseMinimalistStyle = _isInGlanceMode && !_isShown);
        }

        /// <summary>
        /// A root without its own interline value draws no box, so navigation starts at its first
        /// child instead. The vertex inserted by UnifyRoots is built without setting
        /// HasInterlineValue. If the root has no children, the root is returned anyway.
        /// </summary>
        private BooleanVertex FirstVertexWhichWillShowBoxes() {
            var root = BooleanGraph.GetRoot();
            if (!root.HasInterlineValue) {
                var firstChild = BooleanGraph.GetChildren(root).FirstOrDefault();
                if (firstChild == null) {
                    return root;
                }
                return firstChild;
            }
            return root;
        }

        private string _numericShortcut;
        public string NumericShortcut {
            get { return _numericShortcut; }
            set {
                if (value == _numericShortcut) {
                    return;
                }
                _numericShortcut = value;
                RaisePropertyChanged("NumericShortcut");
            }
        }

        public bool DisplayBooleanValueAsSemiTransparent => true;

        [UsedImplicitly]
        public bool? BooleanValue {
            get { return _booleanValue; }
            set {
                if (value.Equals(_booleanValue))
                    return;
                _booleanValue = value;
                RaisePropertyChanged("BooleanValue");
            }
        }

        public SimplifyTree BooleanGraph {
            get { return _graph; }
            private set {
                _graph = value;
                RaisePropertyChanged("BooleanGraph");
            }
        }
        #region Initalization

        private void ShowOrUpdateHUD() {
            ExpandCommand.Execute(this);
        }

        /// <summary>
        /// Collects vertices that draw a box, down to depth levels of boxed vertices. Vertices
        /// without a box are stepped through without using up depth. For example, with depth 2, a
        /// boxed root and children A (boxed) and B (unboxed, with boxed child C), the result is
        /// root, A, C: A at depth 1 stops there, while B passes depth 1 on to C.
        /// </summary>
        private IEnumerable<BooleanVertex> GetOffspring(BooleanVertex vertex, int depth) {
            if (depth <= 1 && vertex.ShouldShowSimplifyBox()) {
                return vertex.Yield();
            }
            if (vertex.ShouldShowSimplifyBox()) {
                return vertex.Concat(_graph.GetChildren(vertex).SelectMany(vx => GetOffspring(vx, depth - 1)));
            }
            return _graph.GetChildren(vertex).SelectMany(vx => GetOffspring(vx, depth));
        }

        private void InitializeViewModel(SafeDebuggerShared.Helpers.StatementVisualizationResult results) {
            ExpressionBeingVisualized = results.ExpressionBeingVisualized;
            UpdateButtonToIndicateBooleanResult(results.ExpressionValues, results.ExpressionBeingVisualized);
            // ToDictionary throws if two view models share an expression, so each syntax node has
            // at most one view model and one presented value.
            _expressionViewModels = CreateVMs(results).ToDictionary(ev => ev.ExpressionWithValue.Expression, ev => ev);
            // ValuesPresented must be filled before CreateGraph runs, because CreateVertex looks
            // nodes up in it.
            ValuesPresented = _expressionViewModels.Values.Select(v => v.ExpressionWithValue).ToList();
            UnevalutedNodes = results.UnevaluatedNodes;
            // True when at least one presented value is a side-effect value that has not been
            // evaluated yet.
            HasUnevaluatedSideEffects = ValuesPresented.Any(v => v.Value is SideEffectCausingValue a && !a.IsEvaluated);
            BooleanGraph = CreateGraph(results.ExpressionBeingVisualized);
            // Each CanExecute repeats the same lookup as its action. SetActiveVertex calls
            // InvalidateRequerySuggested so WPF re-queries them after every move. The commands are
            // recreated on every initialization.
            GoUpCommand = new DebugModeCommand(delegate { SetActiveVertex(GetUpNode()); }, delegate { return GetUpNode() != null; });
            GoDownCommand = new DebugModeCommand(delegate { SetActiveVertex(GetDownNode()); }, delegate { return GetDownNode() != null; });
            GoLeftCommand = new DebugModeCommand(delegate { SetActiveVertex(GetLeftNode()); }, delegate { return GetLeftNode() != null; });
            GoRightCommand = new DebugModeCommand(delegate { SetActiveVertex(GetRightNode()); }, delegate { return GetRightNode() != null; });
        }

        private List<ExpressionViewModel> CreateVMs(SafeDebuggerShared.Helpers.StatementVisualizationResult results) {
            // Works on a copy so items can be removed while looping. A view model that shows stale
            // data and nothing meaningful is disposed and dropped, so it never reaches
            // ValuesPresented.
            var viewModels = _simplifySanitizer.GetSanitizedExpressionValues(results.ExpressionValues).ToList().Select(CreateExpressionViewModelFor).ToList();
            foreach (var viewModel in viewModels.ToList()) {
                if (viewModel.IsShowingStaleData() && !viewModel.IsShowingMeaningfulInformation()) {
                    viewModel.Dispose();
                    viewModels.Remove(viewModel);
                }
            }
            return viewModels;
        }

        internal IEnumerable<ExpressionWithValue> ValuesPresented { get; set; }

        private void UpdateButtonToIndicateBooleanResult(IEnumerable<ExpressionWithValue> valuesToDisplay, SyntaxNode syntaxNode) {
            // Matches the visualized node directly or with its enclosing parentheses removed. When
            // nothing matches, BooleanValue keeps its previous value.
            var evaluatedExpressions = valuesToDisplay.FirstOrDefault(v => syntaxNode == v.Expression ||
                syntaxNode.UnwrapParenthesis() == v.Expression);
            if (evaluatedExpressions == null) {
                return;
            }
            BooleanValue = evaluatedExpressions.Value.GetBooleanValue();
        }

        private void UnifyRoots(SimplifyTree graph, SyntaxNode root, List<BooleanVertex> vertices) {
            // The check counts distinct syntax nodes in the list. When two or more differ, a
            // vertex for the whole root node is put at index 0, with no boolean value and no side
            // effect.
            if (HasMoreThanOneRoot(vertices)) {
                vertices.Insert(0, new BooleanVertex(graph, default(bool?), false, root, this));
            }
        }

        private static bool HasMoreThanOneRoot(List<BooleanVertex> vertices) {
            return vertices.Select(vy => vy.SyntaxNode).Distinct().Count() > 1;
        }

        /// <summary>
        /// Walks the syntax ancestors nearest first and returns the first one that has a vertex.
        /// The result is null when none has, which disables GoUpCommand.
        /// </summary>
        private static BooleanVertex FindParent(BooleanVertex vertix, IEnumerable<BooleanVertex> vertices) {
            return GetAncestors(vertix.SyntaxNode)
                .Select(p => vertices.FirstOrDefault(v => v.SyntaxNode == p))
                .WhereNotNull()
                .FirstOrDefault();
        }

        private static IEnumerable<SyntaxNode> GetAncestors(SyntaxNode n) {
            // The generated sequence begins with the node itself, which Skip(1) drops.
            return EnumerableEx.Generate(n, GetAncestor).Skip(1);
        }

        private static SyntaxNode GetAncestor(SyntaxNode node) {
            // Ordinary nodes use their syntax parent. Only the left operand of a conditional
            // access (the x in x?.y) is redirected to an identifier inside the WhenNotNull part.
            if (!(node.Parent is ConditionalAccessExpressionSyntax accessExpr) || accessExpr.Expression != node) {
                return node.Parent;
            }

            // In a chained access such as a?.b?.c, the first identifier in the nested access's
            // subtree, in document order, is used.
            if (accessExpr.WhenNotNull is ConditionalAccessExpressionSyntax) {
                return accessExpr.WhenNotNull.DescendantNodesAndSelf().FirstOrDefault(p => p is IdentifierNameSyntax);
            }

            return accessExpr.WhenNotNull.VisitWithoutArgumentListProperly().LastOrDefault(n1 => n1 is IdentifierNameSyntax);
        }

        private BooleanVertex CreateVertex(SimplifyTree graph, SyntaxNode syntaxNode) {
            // SingleOrDefault cannot meet duplicates here, because ValuesPresented comes from
            // dictionary values with distinct expressions. A node without a presented value yields
            // no vertex.
            var valueToDisplay = ValuesPresented.SingleOrDefault(v => syntaxNode == v.Expression);
            if (valueToDisplay != null) {
                var boolValue = valueToDisplay.Value.GetBooleanValue();
                var isSideEffect = valueToDisplay.Value is SideEffectCausingValue;
                return new BooleanVertex(graph, boolValue, isSideEffect, syntaxNode, this) {HasInterlineValue = true};
            }
            return null;
        }

        /// <summary>
        /// The box is marked initialized even on failure, so the UI can show DisableReason, which
        /// ButtonTooltip also returns while disabled.
        /// </summary>
        private void FailGracefully(string failureReason) {
            IsEnabled = false;
            DisableReason = failureReason;
            IsExpressionDataInitialized = true;
            IsShown = false;
            UpdateHudCommand.Execute(this);
        }

        private void Initialize(ICommand expandCommand, ICommand unexpandCommand) {
            ExpandCommand = expandCommand;
            UnexpandCommand = unexpandCommand;
            // The toggle chooses between the two commands by the current IsShown value.
            ToggleExpandedCommand = new RelayCommand(x => {
                if (IsShown) UnexpandCommand.Execute(this);
                else ExpandCommand.Execute(this);
            });
        }

        #endregion

        public void UpdateData(SafeDebuggerShared.Helpers.StatementVisualizationResult result) {
            // ForceInterlineUpdate is set before re-initializing. The old active vertex is then
            // matched in the new graph by syntax node. If nothing matches, SetActiveVertex ignores
            // the null and ActiveVertex keeps the old vertex object. ActiveVertex must already be
            // set, or reading its SyntaxNode throws.
            ForceInterlineUpdate = true;
            InitializeData(result, setActiveVertex: false);
            SetActiveVertex(_graph.Vertices.FirstOrDefault(vx => vx.SyntaxNode == ActiveVertex.SyntaxNode));
        }

        public bool ForceInterlineUpdate { get; set; }

        public void InitializeData(SafeDebuggerShared.Helpers.StatementVisualizationResult result, bool setActiveVertex = true) {
            if (!result.Succeeded) {
                FailGracefully(result.FailureReason);
                return;
            }
            InitializeViewModel(result);
            // With conflicting debugger options, the view models and graph are built but the box
            // is neither marked initialized nor failed.
            if (result.IsMissingDueToConflictingDebuggerOptions) {
                return;
            }
            // A statement whose values are all literals counts as empty, just like one with no
            // values. Either way it is reported through FailGracefully with IsEmpty set.
            if (ValuesPresented.IsEmpty() || ValuesPresented.All(v => v.Expression is LiteralExpressionSyntax)) {
                IsEmpty = true;
                const string nothingToVisualizeError = "Statement did not contain any interesting data to visualize.";
                FailGracefully(nothingToVisualizeError);
                return;
            }
            IsExpressionDataInitialized = true;
            if (setActiveVertex) {
                // UpdateData passes false here so it can restore its own active vertex instead of
                // the root.
                SetActiveVertex(BooleanGraph.GetRoot());
            }
        }

        private bool _isEmpty;
        public bool IsEmpty {
            get { return _isEmpty; }
            set
            {
                _isEmpty = value;
                RaisePropertyChanged("IsEmpty");
            }
        }

        public void NavigateToExpression(SyntaxNode syntaxNode) {
            // Searches from the end of Vertices, so when several vertices share a node the later
            // one wins over, for example, a unified root at index 0.
            var vertexToNavigateTo = _graph.Vertices.Reverse().FirstOrDefault(v => v.SyntaxNode == syntaxNode);
            SetActiveVertex(vertexToNavigateTo);
        }

        public void NavigateToExpressionUnderMouse(int position) {
            if (_isEnabled && _isExpressionDataInitialized)
            {
                // The vertex latest in Vertices whose span contains the caret position is chosen.
                var vertexForMousePosition = _graph.Vertices.Reverse()
                    .FirstOrDefault(v => v.SyntaxNode.Span.Contains(position));
                // A position inside the visualized expression but outside every vertex still
                // expands the box. SetActiveVertex then ignores the null vertex.
                if (vertexForMousePosition != null || ExpressionBeingVisualized.Span.Contains(position))
                {
                    if (!IsShown) {
                        ExpandCommand.Execute(this);
                    }
                    if (ActiveVertex != vertexForMousePosition) {
                        SetActiveVertex(vertexForMousePosition);
                    }
                }

            }
        }

        private BooleanVertex GetUpNode() {
            return FindParent(ActiveVertex, _graph.Vertices);
        }

        private BooleanVertex GetDownNode() {
            // Prefers a vertex on the remembered path whose node lies strictly below the active
            // node (Ancestors excludes the node itself). Otherwise it takes the active vertex's
            // first child.
            return _currentPath.LastOrDefault(vx => vx.SyntaxNode.Ancestors(true).Contains(ActiveVertex.SyntaxNode))
                ?? _graph.GetChildren(ActiveVertex).FirstOrDefault();
        }

        private BooleanVertex GetLeftNode() {
            return MakeSureNoAncestor(_graph.GetPreviousSibling(ActiveVertex));
        }

        private BooleanVertex GetRightNode() {
            return MakeSureNoAncestor(_graph.GetNextSibling(ActiveVertex));
        }

        private BooleanVertex MakeSureNoAncestor(BooleanVertex sibling) {
            // A sibling that is also an ancestor of the active vertex is refused. The null result
            // disables GoLeftCommand or GoRightCommand.
            if (_graph.GetAncestors(ActiveVertex).Contains(sibling)) {
                return null;
            }
            return sibling;
        }

        internal void SetActiveVertex(BooleanVertex vertix) {
            // A null target is ignored everywhere, which the navigation and mouse handlers rely
            // on.
            if (vertix == null) {
                return;
            }
            // The path is rebuilt only when the target lies off it, so moving along the path keeps
            // the remembered descent.
            if (!_currentPath.Contains(vertix)) {
                _currentPath = _graph.GetAncestors(vertix).ToImmutableList();
                _graph.Vertices.ForEach(v => v.IsInCurrentPath = _currentPath.Contains(v));
            }
            ActiveVertex = vertix;
            _graph.Vertices.ForEach(v => v.IsActiveVertex = v == ActiveVertex);
            // Expression highlighting applies only while the box is shown.
            _expressionViewModels.Values.ForEach(vm => vm.IsHighlighted = IsShown && vm.ExpressionWithValue.Expression == ActiveVertex.SyntaxNode);
            UpdateNodeBackgrounds();
            UpdateVerticesToDisplay(ActiveVertex);
            // A shown box re-runs ExpandCommand to refresh its HUD; a hidden one only updates the
            // HUD.
            if (IsShown)
                ShowOrUpdateHUD();
            else
                UpdateHudCommand.Execute(this);
            CommandManager.InvalidateRequerySuggested();
        }
        
        private void UpdateNodeBackgrounds()
        {
            // Children or ancestors with a true value become green and those with false become
            // red. Vertices with a null value are in neither list.
            GreenNodes = DeterminesVerticesToPaintRedOrGreen(_graph, ActiveVertex).Where(vx => vx.BooleanValue == true).ToList();
            RedNodes = DeterminesVerticesToPaintRedOrGreen(_graph, ActiveVertex).Where(vx => vx.BooleanValue == false).ToList();
        }

        private void UpdateVerticesToDisplay(BooleanVertex vertex)
        {
            var vertices = FindVerticesToShow(vertex);
            // Only presented values whose expression belongs to one of the chosen vertices are
            // displayed.
            ValuesToDisplay = ValuesPresented
                .Where(v => v.Expression.In(vertices.Select(vx => vx.SyntaxNode))).ToList();
            DisplayedLevels = CalcDisplayedLevels(vertices);
        }

        private IEnumerable<BooleanVertex> FindVerticesToShow(BooleanVertex vertex) {
            if (!IsEnabled) {
                return Enumerable.Empty<BooleanVertex>();
            }

            // If the chosen vertex yields fewer levels than wanted, the search climbs to parents,
            // but only through single-line parents. For example, a leaf asking for 5 levels climbs
            // until 5 levels fit or the next parent is null or spans lines.
            int levelsToShow = CalculateLevelsToShow(vertex);
            var displayedVertices = GetVerticesToDisplay(vertex, levelsToShow);
            while (CalcDisplayedLevels(displayedVertices) < levelsToShow) {
                var parent = _graph.GetParent(vertex);
                if (parent == null || !parent.SyntaxNode.IsOnSingleLine()) {
                    return displayedVertices;
                }
                vertex = parent;
                displayedVertices = GetVerticesToDisplay(vertex, levelsToShow);
            }
            return displayedVertices;
        }

        private int CalculateLevelsToShow(BooleanVertex vertex) {
            // In glance mode while collapsed, one level is shown if the vertex has its own view
            // model and two if it does not; otherwise five.
            int levelsToShow = IsInGlanceMode && !IsShown
                ? GetExpressionViewModelFor(vertex.SyntaxNode) == null ? 2 : 1
                : 5;
            return levelsToShow;
        }

        private IEnumerable<BooleanVertex> GetVerticesToDisplay(BooleanVertex vertex, int levelsToShow) {
            // A node spanning several lines, other than a switch statement, shows nothing if it
            // has a boolean value and only itself if not.
            if (vertex.SyntaxNode.GetStartLocation().Line != vertex.SyntaxNode.GetEndLocation().Line &&
                !(vertex.SyntaxNode is SwitchStatementSyntax)) {
                return vertex.BooleanValue.HasValue ? new List<BooleanVertex>() : vertex.Yield().ToList();
            }
            return GetOffspring(vertex, levelsToShow).ToList();
        }

        private int CalcDisplayedLevels(IEnumerable<BooleanVertex> vertices) {
            if (vertices.IsEmpty()) {
                return 0;
            }
            // Counts the levels from the shallowest to the deepest display depth. For example,
            // depths 2, 3 and 4 give 4 - 2 + 1 = 3. An empty set gives 0.
            var displayDepths = vertices.Select(BooleanGraph.GetDisplayDepth).ToList();
            return displayDepths.Max() - displayDepths.Min() + 1;
        }

        private ExpressionViewModel CreateExpressionViewModelFor(ExpressionWithValue vm) {
            // Side-effect values get a SideEffectViewModel with the evaluate and unmark commands;
            // all others get a SimplifyExpressionViewModel. Both start with the current minimalist
            // style.
            if (vm.Value is SideEffectCausingValue) {
                return new SideEffectViewModel(_starsChangedObservers,
                    _evaluateSideEffectOnceCommand, _unmarkAsPureCommand, _evaluateNowMenuFactory,
                    this)
                {
                    ExpressionWithValue = vm,
                    UseMinimalistStyle = _isInGlanceMode && !_isShown
                };
            }
            return new SimplifyExpressionViewModel(_starsChangedObservers, this, ShowWand) 
            {
                ExpressionWithValue = vm,
                UseMinimalistStyle = _isInGlanceMode && !_isShown
            };
        }

        public ExpressionViewModel GetExpressionViewModelFor(SyntaxNode syntaxNode) {
            // Returns null for nodes that have no view model, for example a dropped stale one.
            return !_expressionViewModels.TryGetValue(syntaxNode, out ExpressionViewModel expressionViewModel)
                ? null
                : expressionViewModel;
        }

        public List<ExpressionWithValue> ValuesToDisplay { get; private set; }

        internal IReadOnlyList<BooleanVertex> GreenNodes { get; private set; }

        internal IReadOnlyList<BooleanVertex> RedNodes { get; private set; }

        /// <summary>
        /// True when the displayed values differ in count from all box-drawing vertices in the
        /// graph. ValuesToDisplay must already be set by SetActiveVertex.
        /// </summary>
        public bool ShouldShowGraph => ValuesToDisplay.Count != _graph.Vertices.Count(v => v.ShouldShowSimplifyBox());

        private bool _isInGlanceMode;

        public bool IsInGlanceMode
        {
            get { return _isInGlanceMode; }
            // No PropertyChanged is raised here. Before the data is initialized, only the field
            // changes, and the display catches up at the next SetActiveVertex.
            set {
                if (_isInGlanceMode == value) {
                    return;
                }
                _isInGlanceMode = value;
                if (IsExpressionDataInitialized) {
                    UpdateVerticesToDisplay(ActiveVertex);
                    UpdateMinimalistStyleOfSubExpressions();
                }
            }
        }

        private bool _shouldShowNumericShortcut;
        public bool ShouldShowNumericShortcut
        {
            get { return _shouldShowNumericShortcut; }
            set
            {
                _shouldShowNumericShortcut = value;
                RaisePropertyChanged(nameof(ShouldShowNumericShortcut));
            }
        }

        public int NumericShortcutInt { get; set; }

        internal static IEnumerable<BooleanVertex> DeterminesVerticesToPaintRedOrGreen(SimplifyTree graph, BooleanVertex activeVertex)
        {
            // If any child of the active vertex has a boolean value, all children are returned,
            // including null-valued ones. Otherwise the first ancestor from GetAncestors that has
            // a value is returned. For example, active a && b with a true and b false paints a
            // green and b red.
            var childrenOfActiveVertex = graph.GetChildren(activeVertex).ToList();
            return childrenOfActiveVertex.Any(v => v.BooleanValue != null) 
                ? childrenOfActiveVertex 
                : graph.GetAncestors(activeVertex).Where(v => v.BooleanValue != null).Take(1);
        }

        public int GetDisplayDepth(SyntaxNodeOrToken node) {
            // First throws when no vertex wraps the node. The cast makes both sides
            // SyntaxNodeOrToken values so they compare as equal.
            var vertex = _graph.Vertices.First(v => (SyntaxNodeOrToken) v.SyntaxNode == node);
            return _graph.GetDisplayDepth(vertex);
        }

        private bool _shouldBeAboveLine;
        public bool ShouldBeAboveLine
        {
            get { return _shouldBeAboveLine; }
            set {
                if (value == _shouldBeAboveLine) {
                    return;
                }
                _shouldBeAboveLine = value;
                RaisePropertyChanged(nameof(ShouldBeAboveLine));
            }
        }

        private void OnStarsChanged(object sender, StarsChangedEventArgs e) {
            // Stars can change before InitializeData has built any view models.
            if (_expressionViewModels == null)
                return;

            foreach (var viewModel in _expressionViewModels.Values) {
                // Each view model refreshes how its value is presented.
                viewModel.UpdateValuePresentor();
            }
        }

        public void Clear() {
            // Handlers are detached before the null check, so they are removed even when no data
            // was ever loaded.
            foreach (var observer in _starsChangedObservers) {
                observer.StarsChanged -= OnStarsChanged;
            }
            if (_expressionViewModels == null)
                return;

            foreach (var viewModel in _expressionViewModels.Values) {
                viewModel.Dispose();
            }
        }

        /// <summary>
        /// A disabled box shows its failure reason; otherwise the text depends on
        /// IsShowingPredictiveData.
        /// </summary>
        public string ButtonTooltip => !IsEnabled ? DisableReason
            : !IsShowingPredictiveData ? "View historical results" : "View predictive results";

        /// <summary>
        /// The value is handed by value to each SimplifyExpressionViewModel when it is created, so
        /// view models that already exist keep the value they got.
        /// </summary>
        internal bool ShowWand {
            private get { return _showWand; }
            set { _showWand = value; }
        }
    }
}
