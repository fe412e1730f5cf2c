/*
 * Highlights code for the fluent and simplify views. When fluent analysis is active it highlights
 * the query of the chosen part; otherwise it highlights the expression of the active
 * visualization. While a node is highlighted, the editor's own text markers and current-line
 * highlight are hidden, and they are restored when the highlight goes away. Initialize must be
 * called to wire the events: repository updates and fluent-state changes both lead to
 * UpdateMarkers, and design mode leads to ShowDesignMode. The shared _syntaxNodeUnderMarker field
 * remembers which node is drawn, so a change can be detected.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer.StatementsVisualization.Payloads;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITextMarkerEmphasizerWorker))]
    internal class SimplifyAndFluentTextMarkerEmphasizerWorker : TextMarkerEmphasizerWorkerBase
    {
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public SimplifyAndFluentTextMarkerEmphasizerWorker(DebugController debugController,
            CompleteExpressionViewModelRepository repository,
            IFluentPartState fluentPartState,
            OpenTextViewCollection openTextViews,
            TextMarkerHelper textMarkerHelper,
            HighlightCodeLinesBackgroundVisualization highlightLineOfCodeBackground)
            : base(
                debugController,
                repository,
                openTextViews,
                textMarkerHelper,
                highlightLineOfCodeBackground)
        {
            try
            {
                _fluentPartState = fluentPartState;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override void Initialize()
        {
            _debugController.EnterDesignMode += DebugControllerOnEnterDesignMode;
            _repository.ViewModelsUpdated += Repository_ViewModelsUpdated;
            // Initialize dereferences _fluentPartState, so it relies on the constructor having
            // stored it.
            _fluentPartState.ActiveStateChanged += FluentPartState_ActiveStateChanged;
        }

        private void DebugControllerOnEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            ShowDesignMode();
        }

        private void Repository_ViewModelsUpdated(object sender, System.EventArgs e)
        {
            UpdateMarkers();
        }

        private void FluentPartState_ActiveStateChanged(object sender, System.EventArgs e)
        {
            UpdateMarkers();
        }

        private void UpdateMarkers()
        {
            if (_fluentPartState.Active)
            {
                // The part is chosen in this order: the selected part, then the first selected
                // invocation part, then the first part overall.
                var part = _fluentPartState.SelectedPart ??
                           _fluentPartState.SelectedInvocationParts.FirstOrDefault() ??
                           _fluentPartState.Parts.FirstOrDefault();
                if (part != null)
                {
                    SyntaxNode node = part.OriginalLinqQuery;
                    // Redrawing happens only when the query node changes, so repeated events for
                    // the same part do not clear and redraw the highlight.
                    if (_syntaxNodeUnderMarker != node)
                    {
                        _highlightLineOfCodeBackground.ClearAll();
                        _syntaxNodeUnderMarker = node;
                        // The hidden-marker list is reset before HideVsTextMarkers runs again for
                        // the new node.
                        _hiddenTextMarkers.Clear();
                        HideVsTextMarkers();
                        HideCurrentLineHighlight();
                        _highlightLineOfCodeBackground.Visualize(new VisualizationTarget(node).Yield());
                    }
                }
                else
                {
                    // With no part to show, the highlight is removed and editor markers are
                    // restored, while _syntaxNodeUnderMarker keeps its previous value.
                    _highlightLineOfCodeBackground.ClearAll();
                    ShowVsTextMarkers();
                    RestoreCurrentLineHighlight();
                }
            }
            else
            {
                // In DataTips mode the editor state is restored and the method returns without
                // updating _syntaxNodeUnderMarker.
                if (_repository.CurrentDisplayType == StatementDisplayType.DataTips)
                {
                    // When switched to datatips mode - we need to make sure the state is switched
                    _highlightLineOfCodeBackground.ClearAll();
                    ShowVsTextMarkers();
                    RestoreCurrentLineHighlight();
                    return;
                }

                var explanationViewModelVisualizationExpressionBeingVisualized =
                    _repository.ActiveVisualizationViewModel?.ExpressionBeingVisualized;
                // When the visualized expression differs from the one drawn, including a change to
                // or from null, the old highlight is removed and the editor markers come back
                // first.
                if (_syntaxNodeUnderMarker != explanationViewModelVisualizationExpressionBeingVisualized)
                {
                    _highlightLineOfCodeBackground.ClearAll();
                    ShowVsTextMarkers();
                    RestoreCurrentLineHighlight();
                }
                _syntaxNodeUnderMarker = explanationViewModelVisualizationExpressionBeingVisualized;

                // This runs whenever a node is present, even an unchanged one, so markers are
                // hidden and the node is passed to Visualize again on each update.
                if (_syntaxNodeUnderMarker != null)
                {
                    HideVsTextMarkers();
                    HideCurrentLineHighlight();

                    _highlightLineOfCodeBackground.Visualize(new VisualizationTarget(_syntaxNodeUnderMarker).Yield());
                }
            }
        }
    }
}
