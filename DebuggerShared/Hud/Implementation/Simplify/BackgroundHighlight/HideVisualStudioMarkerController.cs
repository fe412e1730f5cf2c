/*
 * Hides the editor's own text markers behind a regular background on lines where interline HUD
 * controllers draw their visuals. It does this only where a multi-line text marker or a multi-line
 * next statement to execute overlaps them. GetNodes lazily collects the interline controllers from
 * the MEF-imported controller set and subscribes to their HudUpdated events. A theme change, a
 * restored text marker or an interline HUD update each call the base Initiate; the first two call
 * ClearAll first, so the hidden markers are rebuilt from scratch.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.BackgroundHighlight
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using DebuggerShared.Extension_Methods;
    using DebuggerShared.Hud.TextBackground;
    using DebuggerShared.Roslyn;
    using DebuggerShared.Services.ErrorNotification;
    using DebuggerShared.Themes;
    using DebuggerShared.Visualizer;
    using DebuggerShared.Visualizer.StatementsVisualization;
    using DebuggerShared.Visualizer.Suspendables;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp.Extensions;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.TextManager.Interop;
    using SafeDebuggerShared.Visualizer.Controller;
    using Extension_Methods;
    using DebuggerShared.Visualizer.StatementsVisualization.Payloads;

    #endregion

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class HideVisualStudioMarkerController : SimpleHudVisualizationController
    {
        private readonly TextMarkerHelper _textMarkerHelper;
        /// <summary>
        /// MEF fills this field after the constructor has run, so it is read lazily in Initialize
        /// rather than in the constructor.
        /// </summary>
        [ImportMany]
        private IEnumerable<IVisualizationController> _visualizationControllers;
        /// <summary>
        /// A deferred LINQ query over the imported controllers. It stays null until Initialize
        /// first finds the imports set, and a non-null value marks initialization as done.
        /// </summary>
        private IEnumerable<HudVisualizationControllerBase> _interlineHudControllers;

        [ImportingConstructor]
        public HideVisualStudioMarkerController(OpenTextViewCollection textViewCollection,
                                                DebugController debugController,
                                                DelayedDispatcherActionRunner delayedActionRunner,
                                                HideVisualStudioMarkerWithRegularBackgroundVisualization
                                                    visualization,
                                                IThemingManager themingManager,
                                                TextMarkerHelper textMarkerHelper,
                                                TextMarkerEmphasizer textMarkerEmphasizer,
                                                VisualizationCoordinatorFactory visualizationCoordinatorFactory) : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            // Exceptions are logged without showing the error UI, so the constructor itself does
            // not throw.
            try
            {
                _textMarkerHelper = textMarkerHelper;
                themingManager.ThemeChanged += OnThemeChanged;
                textMarkerEmphasizer.TextMarkerRestored += (a, b) =>
                    {
                        this.ClearAll();
                        this.Initiate();
                    };
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", ex);
            }
        }

        private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            ClearAll();
            Initiate();
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
        {
            Initialize();

            return
                    _interlineHudControllers.SelectMany(v=>v.Targets).
                        GroupBy(
                        t =>
                        new{ t.SyntaxNodeOrToken.GetStartLocation().Line,t.FilePath})
                        .Select(g => g.MaxBy(s => s.TextSpan.Length).SyntaxNodeOrToken)
                        .Where(s => _textMarkerHelper.GetTextMarkersOverlappingExpression(s).Any(SpansMultipleLines) || IntersectsWithMultilineYellowMarker(parseData, s));
        }

        private static bool IntersectsWithMultilineYellowMarker(DebuggerShared.Visualizer.DebuggerBreakParseData parseData, Microsoft.CodeAnalysis.SyntaxNodeOrToken s)
        {
            // A missing or single-line next statement never counts, so only a highlight spanning
            // several lines can select a node here.
            if (parseData.NextStatementToExecute != null && parseData.NextStatementToExecute.SpansMultipleLines())
                return s.Span.IntersectsWith(parseData.NextStatementToExecute.Span);

            return false;
        }

        private bool SpansMultipleLines(IVsTextLineMarker marker)
        {
            var textSpan = marker.GetTextSpan();
            return !(textSpan.iStartLine == textSpan.iEndLine);
        }

        private void Initialize()
        {
            // Does nothing until the imports exist and runs the subscription loop once, so each
            // HudUpdated handler is attached only one time.
            if(_visualizationControllers == null || _interlineHudControllers != null)
                return;
            _interlineHudControllers = _visualizationControllers.OfType<HudVisualizationControllerBase>().Where(v=>v.IsControllingInterlineVisualization);
            foreach (var hudController in _interlineHudControllers)
            {
                hudController.HudUpdated += (a, b) =>
                    {
                        this.Initiate();
                    };
            }
        }
    }
}
