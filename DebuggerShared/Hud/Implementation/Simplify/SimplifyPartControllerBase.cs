/*
 * Base for HUD controllers that draw simplify view models from the shared repository. Initiate
 * runs on any repository update, and also when a text view opens onto a file holding a visible
 * view model's expression. The update then optionally clears all targets and replaces them with
 * the set the subclass builds.
 */
using System.Collections.Immutable;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using EnvDTE;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.Implementation.Simplify {
    abstract class SimplifyPartControllerBase : HudVisualizationControllerBase {
        protected readonly CompleteExpressionViewModelRepository _repository;
        protected SimplifyPartControllerBase(OpenTextViewCollection textViewCollection, SafeDebuggerShared.Visualizer.Controller.DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization,
            CompleteExpressionViewModelRepository repository,
            IVisualizationCoordinator visualizationCoordinator) : base(textViewCollection, debugController,
                delayedActionRunner, visualization, visualizationCoordinator) {
            _repository = repository;
            _repository.ViewModelsUpdated += (s, args) => Initiate();
        }

        protected override void OnTextViewCreated(object sender, TextViewCreatedEventArgs args) {
            var fileName = args.TextView.GetFileName();
            // A view without a file name cannot match any expression's file path, so it is
            // ignored.
            if (fileName == null) {
                return;
            }

            if (_repository.GetVisibleViewModels().Select(vm => vm.ExpressionBeingVisualized.SyntaxTree.FilePath).Any(f => f.IsSameFileName(fileName))) {
                Initiate();
            }
        }

        /// <summary>
        /// Break state changes trigger nothing here; updates come only through repository and text
        /// view events.
        /// </summary>
        public override void OnBreakStateChanged(DebuggerBreakStateData newState) {
        }

        protected override void InitiateHudUpdate() {
            // Subclasses choose whether old targets are cleared before the new set is applied.
            if (ShouldClearBeforeUpdate) {
                ClearAll();
            }
            UpdateCurrentTargets(GetNewTargets());
        }

        protected abstract bool ShouldClearBeforeUpdate { get; }

        protected abstract ImmutableHashSet<VisualizationTarget> GetNewTargets();
    }
}
