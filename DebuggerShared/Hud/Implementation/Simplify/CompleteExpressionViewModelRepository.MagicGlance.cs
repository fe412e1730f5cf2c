using DebuggerShared.Visualizer.StatementsVisualization;

namespace DebuggerShared.Hud.Implementation.Simplify {
    internal partial class CompleteExpressionViewModelRepository {
        /// <summary>
        /// Glance mode shows a view model's values without it being opened: all of them when glancing
        /// everywhere, only the predicted one (the yellow line, about to run) when glancing at the current
        /// line, none when glancing is off.
        /// </summary>
        private static bool ShouldShowMagicGlance(ViewModelMetaData vmd) {
            var settings = GlanceModeSettings.Default;
            if (settings.GlanceAll) {
                return true;
            }
            return settings.GlanceCurrentLine && vmd.ViewModel.IsShowingPredictiveData;
        }
    }
}
