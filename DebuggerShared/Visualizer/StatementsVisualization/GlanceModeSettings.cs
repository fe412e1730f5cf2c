/*
 * Interprets the stored glance-mode number, where zero means it was never configured. GlanceMode
 * maps zero to Hide in the lite version and to ShowOne otherwise. The two flags read zero the same
 * way: GlanceCurrentLine is true for ShowOne, ShowAll or an unset full-version value, and
 * GlanceAll only for an explicit ShowAll.
 */
using DebuggerShared.Services;
using GlanceModeType = DebuggerShared.Visualizer.StatementsVisualization.GlanceModeType;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    public class GlanceModeSettings
    {
        private readonly ElviRioSettings _settings;

        /// <summary>
        /// This is a shared instance bound to the default settings store; the constructor lets
        /// another store be supplied.
        /// </summary>
        public static readonly GlanceModeSettings Default = new GlanceModeSettings(ElviRioSettings.Default);

        public GlanceModeSettings(ElviRioSettings settings)
        {
            _settings = settings;
        }

        public GlanceModeType GlanceMode
        {
            get
            {
                // In lite version,   when config value is 0 when needs to be initialized (initial value),   the default is "Hide"
                // Otherwise check the config.
                if (_settings.GlanceMode == 0)
                {
                    return FeatureToggle.IsRunningLiteVersion ? GlanceModeType.Hide : GlanceModeType.ShowOne;
                }

                return (GlanceModeType)_settings.GlanceMode;
            }
        }

        public bool GlanceCurrentLine => _settings.GlanceMode == (int)GlanceModeType.ShowOne ||
                                         _settings.GlanceMode == (int)GlanceModeType.ShowAll ||
                                         _settings.GlanceMode == 0 && !FeatureToggle.IsRunningLiteVersion;
        public bool GlanceAll => _settings.GlanceMode == (int)GlanceModeType.ShowAll;
    }
}
