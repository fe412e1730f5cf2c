/*
 * Two background visualizations for statement display, both fully opaque and both ignoring the
 * view model. One paints the editor's plain-text background colour over the interline space above
 * and below the text, on the HideVSBackground position, whose layer sits just above the editor's
 * TextMarker layer, so marker colour there is covered. The other paints a theme brush across
 * entire lines on the Background position.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Hud;

namespace DebuggerShared.Visualizer.StatementsVisualization.Payloads
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class HideVisualStudioMarkerWithRegularBackgroundVisualization : TextBackgroundVisualization
    {
        private readonly IThemingManager _themingManager;

        [ImportingConstructor]
        public HideVisualStudioMarkerWithRegularBackgroundVisualization(OpenTextViewCollection openTextViewCollection, HideVisualStudioMarkerTaggerFactory visualizationProvider, CompleteExpressionViewModelRepository repository, IThemingManager themingManager) : base(openTextViewCollection, visualizationProvider, TextBackgroundTag.TextBackgroundTagPosition.HideVSBackground, repository)
        {
            try
            {
                _themingManager = themingManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override Brush GetBrush()
        {
            // The Value call throws if the theming manager returns no colour for plain text; a new
            // brush is built for each tag.
            return new SolidColorBrush(_themingManager.GetVisualStudioItemBackground("Plain Text").Value);
        }

        protected override double GetOpacity(CompleteExpressionViewModel vm)
        {
            // Fully opaque so the covered marker colour does not show through.
            return 1;
        }

        public override TextBackgroundOptions TextBackgroundOptions
        {
            // Interline coverage leaves the text itself uncovered and paints only the gaps between
            // the text and the line edges.
            get { return TextBackgroundOptions.CoverInterlineAdornmentAreaOnly; }
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class HighlightCodeLinesBackgroundVisualization : TextBackgroundVisualization
    {
        [ImportingConstructor]
        public HighlightCodeLinesBackgroundVisualization(OpenTextViewCollection openTextViewCollection, HighlightSimplifyBackgroundTaggerFactory visualizationProvider, CompleteExpressionViewModelRepository repository) : base(openTextViewCollection, visualizationProvider, TextBackgroundTag.TextBackgroundTagPosition.Background, repository) { }

        protected override double GetOpacity(CompleteExpressionViewModel vm)
        {
            return 1;
        }

        public override TextBackgroundOptions TextBackgroundOptions
        {
            // Full-line coverage spans from the left edge far past the viewport width, with the
            // line's full height plus one pixel.
            get { return TextBackgroundOptions.CoverEntireLine; }
        }

        protected override Brush GetBrush()
        {
            return (Brush)System.Windows.Application.Current.Resources[ThemeResourcesSimplify.SimplifyActiveHighlightBackgroundBrushBrushKey];
        }
    }
}
