/*
 * Holds one shared list of expression view models for the debugger HUD, each tagged with its
 * frame's stack pointer, a display type and a visibility flag. Callers add and remove view models,
 * and step handling prunes and re-filters them. Most changes funnel through OnViewModelsUpdated,
 * which recomputes layout flags on every entry and raises ViewModelsUpdated for listening
 * controllers. At most one view model is active at a time. Debugger mode changes, exception HUD
 * changes and the Predict setting also push updates in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Hud.Implementation.Shortcut;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace DebuggerShared.Hud.Implementation.Simplify {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal partial class CompleteExpressionViewModelRepository {
        private CompleteExpressionViewModel _activeVisualizationViewModel;
        /// <summary>
        /// Both events start with an empty handler, so raising them never meets a null delegate.
        /// Their argument is true when something opened or when Alt is held.
        /// </summary>
        public event EventHandler<OpenOrClosedEvenArgs> OnActiveVisualizationViewModelChanged = (a, b) => {};
        public event EventHandler<OpenOrClosedEvenArgs> OnNumericShortcutsUpdatad = (a, b) => { };
        private readonly ExceptionHUDChecker _exceptionHudChecker;
        private readonly IEnumerable<IAnnotationAboveLineObserver> _annotationAboveLineObserverCollection;
        [ImportingConstructor]
        public CompleteExpressionViewModelRepository(SafeDebuggerShared.Visualizer.Controller.DebugController debugController,
            ExceptionHUDChecker exceptionHudChecker, [ImportMany] IEnumerable<IAnnotationAboveLineObserver> annotationAboveLineObserverCollection) {
            // Wiring failures are logged without UI and swallowed, so the shared instance is still
            // created even if some of the subscriptions below were never attached.
            try {
                _exceptionHudChecker = exceptionHudChecker;
                _annotationAboveLineObserverCollection = annotationAboveLineObserverCollection ?? Enumerable.Empty<IAnnotationAboveLineObserver>();
                _exceptionHudChecker.ExceptionHUDStateChanged += (a, b) => { OnViewModelsUpdated(); };
                // A change to the Predict setting refreshes only glance mode and notifies
                // listeners. It skips the above-line recalculation that a full update would do.
                ElviRioSettings.Default.PropertyChanged += (sender, args) => {
                    if (args.PropertyName == "Predict") {
                        UpdateMagicGlance();
                        ViewModelsUpdated.Raise(this);
                    }
                };
                // Returning to design mode drops every view model, while entering run mode only
                // closes the active one and leaves the list intact.
                VisualStudioEvents.DebuggerEnterDesignMode += (a, b) => { RemoveAllViewModels(); };
                VisualStudioEvents.DebuggerEnterRunMode += (a, b) => {
                    if (IsSimplifyOpen()) {
                        CloseSimplify();
                    }
                };
            }
            catch (Exception e) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void CloseSimplify() {
            ActiveVisualizationViewModel = null;
        }

        public CompleteExpressionViewModel ActiveVisualizationViewModel {
            get { return _activeVisualizationViewModel; }
            // OnActiveVisualizationViewModelChanged fires only on a real change, but the IsShown
            // refresh and the full update run on every assignment, even of the same value.
            // Assigning null leaves every stored view model with IsShown false.
            set {
                if (_activeVisualizationViewModel != value) {
                    OnActiveVisualizationViewModelChanged.Raise(this, new OpenOrClosedEvenArgs(value!= null));
                }

                _activeVisualizationViewModel = value;
                _viewModels.ForEach(vmd => vmd.ViewModel.IsShown = vmd.ViewModel == value);
                OnViewModelsUpdated();
            }
        }

        /// <summary>
        /// Entries keep insertion order, and later code relies on it: GetVisibleViewModels takes
        /// the last non-predictive entry, and numeric shortcuts walk the list backwards.
        /// </summary>
        private readonly List<ViewModelMetaData> _viewModels = new List<ViewModelMetaData>();

        /// <summary>
        /// Recomputes ShouldBeAboveLine and glance mode for every entry, then raises
        /// ViewModelsUpdated, which SimplifyPartControllerBase answers by re-initiating its HUD.
        /// </summary>
        private void OnViewModelsUpdated() {
            _viewModels.ForEach(UpdateIfSimplifyBoxesShouldBeAboveLine);
            UpdateMagicGlance();
            ViewModelsUpdated.Raise(this);
        }

        public void AddViewModel(CompleteExpressionViewModel vm, ulong stackPointer, StatementDisplayType type) {
            var existing =
                _viewModels.FirstOrDefault(v => v.ViewModel.ExpressionBeingVisualized == vm.ExpressionBeingVisualized &&
                                                v.StackPointer == stackPointer);
            // An earlier entry for the same expression and stack pointer is replaced unless it is
            // a Linq one, which stays alongside the new entry. Only the first match is checked,
            // and removing it already raises one update before the one below.
            if (existing != null && existing.Type != StatementDisplayType.Linq) {
                RemoveViewModel(existing.ViewModel);
            }

            _viewModels.Add(new ViewModelMetaData(stackPointer, true,type, vm));
            OnViewModelsUpdated();
        }

        public void RequestUpdate() {
            OnViewModelsUpdated();
        }

        public void Clear(StatementDisplayType type) {
            _viewModels.RemoveAll(vmm => vmm.Type == type);
            RequestUpdate();
        }

        /// <summary>
        /// Searches only the currently visible view models. Returns the first whose presented
        /// values, visualized expression or unevaluated nodes include node, or null when none does.
        /// </summary>
        public CompleteExpressionViewModel GetCorrespondingViewModel(Microsoft.CodeAnalysis.SyntaxNode node)
        {
            return GetVisibleViewModels().FirstOrDefault(vm => vm.ValuesPresented.Any(n => n.Expression == node) ||
                                                               vm.ExpressionBeingVisualized.Equals(node) ||
                                                               vm.UnevalutedNodes.Contains(node));
        }

        /// <summary>
        /// Silently removes this frame's initialized view models whose presented values all lie
        /// within the span, and reports whether any were removed. A model with no presented values
        /// also qualifies, since All is true on an empty set.
        /// </summary>
        private bool DeleteViewModelsInSpan(int spanStart, int spanEnd, ulong stackPointer)
        {
            // Math.Max keeps the bounds ordered, so an end before the start gives an empty span
            // instead of invalid bounds.
            var span = Microsoft.CodeAnalysis.Text.TextSpan.FromBounds(spanStart, Math.Max(spanStart, spanEnd));
            // The list is copied first because RemoveViewModel edits _viewModels while Count
            // drives the lazy query.
            return _viewModels.ToList().Where(vmd => {
                if (vmd.ViewModel.IsExpressionDataInitialized) {
                    if (vmd.ViewModel.ValuesPresented.All(v => span.Contains(v.Expression.Span))) {
                        return vmd.StackPointer == stackPointer;
                    }
                }

                return false;
            }).Select(vmd => vmd.ViewModel).Count(vm => RemoveViewModel(vm, false)) > 0;
        }

        /// <summary>
        /// Hides and clears the view model, drops every entry holding it and returns whether
        /// anything was removed. If it was active, the setter's own full update runs even when
        /// raiseEventOnRemoval is false.
        /// </summary>
        public bool RemoveViewModel(CompleteExpressionViewModel vm, bool raiseEventOnRemoval = true) {
            if (vm == null) {
                return false;
            }

            if (ActiveVisualizationViewModel == vm) {
                ActiveVisualizationViewModel = null;
            }

            if (_viewModels.Any(vmd => vmd.ViewModel.Equals(vm))) {
                vm.IsShown = false;
                vm.Clear();
                int removed = _viewModels.RemoveAll(vmd => vmd.ViewModel.Equals(vm));
                if (raiseEventOnRemoval && removed > 0) {
                    OnViewModelsUpdated();
                }

                return removed > 0;
            }

            return false;
        }

        /// <summary>
        /// Brings the list in line with a debugger step. It drops entries whose stack pointer is
        /// below mostNestedStackPointer, shows only the current frame's entries, and raises one
        /// update only if something changed.
        /// </summary>
        public void UpdateOnStep(ulong currentStackPointer, ulong mostNestedStackPointer, int? oldDebuggerPostion, int? newDebuggerPosition) {
            bool changed = _viewModels.Where(vmd => vmd.StackPointer < mostNestedStackPointer).Select(kvp => kvp.ViewModel).ToList().Count(vm => RemoveViewModel(vm, false)) > 0;

            foreach (var vmd in _viewModels) {
                bool isVisible = vmd.StackPointer == currentStackPointer;
                if (vmd.IsVisible != isVisible) {
                    vmd.IsVisible = isVisible;
                    changed = true;
                }
            }

            // A backwards move, such as old position 120 and new position 80, deletes this frame's
            // view models lying wholly within 80 to 120. Comparisons against a null position are
            // false anyway.
            if (oldDebuggerPostion > newDebuggerPosition && oldDebuggerPostion.HasValue && newDebuggerPosition.HasValue)
            {
                changed |= DeleteViewModelsInSpan(newDebuggerPosition.Value, oldDebuggerPostion.Value, currentStackPointer);
            }

            if (changed)
            {
                OnViewModelsUpdated();
            }
        }

        public IReadOnlyList<CompleteExpressionViewModel> GetVisibleViewModels()
        {
            return GetVisibleViewModels(!FeatureToggle.IsRunningLiteVersion);
        }

        /// <summary>
        /// Returns visible entries of the current display type. In NormalExpression mode without
        /// history it keeps every predictive entry plus only the last non-predictive one, so [A, P,
        /// B] with P predictive becomes [P, B].
        /// </summary>
        public List<CompleteExpressionViewModel> GetVisibleViewModels(bool showHistoricalVMs)
        {
            var visibleViewModels = _viewModels.Where(vm => vm.IsVisible && vm.Type == CurrentDisplayType).Select(vm => vm.ViewModel)
                .ToList();
            if (CurrentDisplayType == StatementDisplayType.NormalExpression && !showHistoricalVMs)
            {
                var lastF10 = visibleViewModels.LastOrDefault(v => !v.IsShowingPredictiveData);
                visibleViewModels.RemoveAll(v => v != lastF10 && !v.IsShowingPredictiveData);
            }
                
            return visibleViewModels;
        }

        public event EventHandler ViewModelsUpdated;
        
        public bool IsSimplifyOpen() {
            return ActiveVisualizationViewModel != null;
        }
        
        /// <summary>
        /// Removes each entry silently from a copy of the list. Clearing the active view model then
        /// runs its own update, and one more follows.
        /// </summary>
        public void RemoveAllViewModels() {
            _viewModels.ToList().ForEach(vmd => RemoveViewModel(vmd.ViewModel, false));
            ActiveVisualizationViewModel = null;
            OnViewModelsUpdated();
        }

        /// <summary>
        /// Resets every shortcut first. With Alt held, it numbers up to nine navigable view models
        /// taken from the end of the list backwards, stepping with FindVMInDiffrentLine so
        /// consecutive numbers land on different lines.
        /// </summary>
        public void UpdateNumericShortcuts(bool isAltHeld)
        {
            _viewModels.ForEach(vmd => {
                vmd.ViewModel.ShouldShowNumericShortcut = false;
                vmd.ViewModel.NumericShortcut = null;
                vmd.ViewModel.NumericShortcutInt = 0;
            });
            var models = _viewModels.Where(CanNavigateTo).Select(vmd => vmd.ViewModel).Reverse().ToList();

            var count = models.ToList().Count;
            if (isAltHeld) {
                int i = 1;
                CompleteExpressionViewModel vm = models.FirstOrDefault();
                // With Alt held but nothing navigable, this returns before
                // OnNumericShortcutsUpdatad is raised.
                if (vm == null) return;
                // Stops at nine or when no further candidate is found, so fewer numbers than
                // models can be assigned.
                while (i <= Math.Min(9, count) && vm != null) {
                    vm.NumericShortcutInt = i;
                    vm.NumericShortcut = i.ToString();
                    vm.ShouldShowNumericShortcut = isAltHeld;
                    vm = FindVMInDiffrentLine(models, vm);
                    i++;
                }
            }

            OnNumericShortcutsUpdatad.Raise(this, new OpenOrClosedEvenArgs(isAltHeld));
        }

        /// <summary>
        /// Asks GetSuccessor for a model after vm whose expression starts on a different line,
        /// comparing positions through vm's syntax tree.
        /// </summary>
        private CompleteExpressionViewModel FindVMInDiffrentLine(IEnumerable<CompleteExpressionViewModel> viewModels,
            CompleteExpressionViewModel vm) {
            Microsoft.CodeAnalysis.SyntaxTree tree = vm.ExpressionBeingVisualized.SyntaxTree;
            return viewModels.GetSuccessor(vm,
                model =>
                    !(tree.GetDebuggerPosition(model.ExpressionBeingVisualized.SpanStart).Line ==
                    tree.GetDebuggerPosition(vm.ExpressionBeingVisualized.SpanStart).Line));
        }

        private bool CanNavigateTo(ViewModelMetaData vmd) {
            return vmd.IsVisible && vmd.ViewModel.IsEnabled && vmd.ViewModel.IsExpressionDataInitialized;
        }

        /// <summary>
        /// Closing the active view model here already refreshes through the setter, before
        /// RequestUpdate refreshes again.
        /// </summary>
        public void SwitchDisplayType(StatementDisplayType type) {
            CurrentDisplayType = type;
            ActiveVisualizationViewModel = null;
            RequestUpdate();
        }

        public StatementDisplayType CurrentDisplayType { get; private set; }

        private void UpdateMagicGlance() {
            foreach (var vmd in _viewModels)
            {
                vmd.ViewModel.IsInGlanceMode = ShouldShowMagicGlance(vmd);
            }
        }

        /// <summary>
        /// Boxes go above the line only when the setting asks for it and neither an exception HUD
        /// nor any above-line annotation observer claims that expression.
        /// </summary>
        private void UpdateIfSimplifyBoxesShouldBeAboveLine(ViewModelMetaData vm)
        {
            bool showingHudOn = _exceptionHudChecker.ShowingExceptionHudOn(vm.ViewModel.ExpressionBeingVisualized);
            bool showingAboveLineHud = ShowingHudAboveLine(vm.ViewModel.ExpressionBeingVisualized);
            vm.ViewModel.ShouldBeAboveLine = ElviRioSettings.Default.SimplifyBoxesShouldBeAboveLine && !showingHudOn && !showingAboveLineHud;
        }

        private bool ShowingHudAboveLine(Microsoft.CodeAnalysis.SyntaxNode expressionBeingVisualized)
        {
            return _annotationAboveLineObserverCollection.Any(o => o.HasAnnotationAboveLine(expressionBeingVisualized));
        }
    }

    internal class ViewModelChangedEventArgs {
        public CompleteExpressionViewModel ViewModel { get; private set; }

        public ViewModelChangedEventArgs(CompleteExpressionViewModel viewModel) {
            ViewModel = viewModel;
        }
    }

}
