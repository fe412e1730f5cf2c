/*
 * Keeps the shared label state in step with saved settings and the Visual Studio theme. MEF
 * creates one shared instance; Start subscribes to theme changes and copies font size, corner
 * style, width and placement from the settings, then the colours. Later theme changes refresh only
 * the four colours, each picked from the light, blue or dark variant of its saved string, parsed
 * into a Color and wrapped in a new brush.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HudOptionsSharedStateThemeChangedWatchDog : IStartable
    {
        private readonly IThemingManager _themingManager;

        [ImportingConstructor]
        public HudOptionsSharedStateThemeChangedWatchDog(IThemingManager themingManager)
        {
            try
            {
                _themingManager = themingManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error in MEF ctor", e);
            }
        }

        public bool CanWaitForIdle => true;

        /// <summary>
        /// Subscribing before the initial load means any theme change after this point recolours
        /// the state; the load itself reads the theme as it is at that moment.
        /// </summary>
        public void Start()
        {
            _themingManager.ThemeChanged += ThemingManagerOnThemeChanged;

            // at the startup set the current colors of the theme
            UpdateHudOptionStateFromElviRioSettings();
        }

        /// <summary>
        /// Non-colour values are copied only here, at startup; a theme change does not re-read
        /// them.
        /// </summary>
        private void UpdateHudOptionStateFromElviRioSettings()
        {
            HudOptionsViewModel.HudOptions.FontSize = ElviRioSettings.Default.AnnotationFontSize;
            // The stored index is cast straight to the enum, so an index with no matching member
            // gives an unnamed enum value instead of an error.
            HudOptionsViewModel.HudOptions.AnnotationCornerStyle = (AnnotationCornerStyleType)ElviRioSettings.Default.AnnotationCornerIndex;
            HudOptionsViewModel.HudOptions.MaxExpressionWidth = ElviRioSettings.Default.MaxExpressionWidth;
            HudOptionsViewModel.HudOptions.IsAnnotationAboveLine = ElviRioSettings.Default.SimplifyBoxesShouldBeAboveLine;
            UpdateColorByTheme();
        }

        /// <summary>
        /// A theme change alters only colours, so font size, corner style, width and placement stay
        /// as they were.
        /// </summary>
        private void ThemingManagerOnThemeChanged(object sender, ThemeChangedEventArgs themeChangedEventArgs)
        {
            UpdateColorByTheme();
        }

        private void UpdateColorByTheme()
        {
            SetSelectedPrimaryColorBySettings();
            SetSelectedSecondaryColorBySettings();
            SetSelectedTrueBackgroundBySettings();
            SetSelectedFalseBackgroundBySettings();
        }

        /// <summary>
        /// Light is the default: any theme other than Blue or Dark uses the light string.
        /// </summary>
        private void SetSelectedPrimaryColorBySettings()
        {
            var primaryColor = ElviRioSettings.Default.AnnotationPrimaryColorLight;
            if (_themingManager.CurrentTheme == VsTheme.Blue)
            {
                primaryColor = ElviRioSettings.Default.AnnotationPrimaryColorBlue;
            }
            else if (_themingManager.CurrentTheme == VsTheme.Dark)
            {
                primaryColor = ElviRioSettings.Default.AnnotationPrimaryColorDark;
            }
            // WPF's ColorConverter parses forms such as "#FF1E1E1E" or "Red"; an unparseable
            // string throws before either property is changed.
            HudOptionsViewModel.HudOptions.PrimaryColor = (Color)ColorConverter.ConvertFromString(primaryColor);
            // The brush is built from the Color just stored, so it must be assigned after it; a
            // new brush is made each time rather than reusing the old one.
            HudOptionsViewModel.HudOptions.PrimaryBrush = new SolidColorBrush(HudOptionsViewModel.HudOptions.PrimaryColor);
        }

        /// <summary>
        /// Same light-by-default choice and Color-then-brush order as the primary colour.
        /// </summary>
        private void SetSelectedSecondaryColorBySettings()
        {
            var secondaryColor = ElviRioSettings.Default.AnnotationSecondaryColorLight;
            if (_themingManager.CurrentTheme == VsTheme.Blue)
            {
                secondaryColor = ElviRioSettings.Default.AnnotationSecondaryColorBlue;
            }
            else if (_themingManager.CurrentTheme == VsTheme.Dark)
            {
                secondaryColor = ElviRioSettings.Default.AnnotationSecondaryColorDark;
            }
            HudOptionsViewModel.HudOptions.SecondaryColor = (Color)ColorConverter.ConvertFromString(secondaryColor);
            HudOptionsViewModel.HudOptions.SecondaryBrush = new SolidColorBrush(HudOptionsViewModel.HudOptions.SecondaryColor);
        }

        /// <summary>
        /// Same theme choice and order; the true and false backgrounds are picked separately from
        /// the same theme.
        /// </summary>
        private void SetSelectedTrueBackgroundBySettings()
        {
            var trueBackgroundColor = ElviRioSettings.Default.TrueColorBackgroundLight;
            if (_themingManager.CurrentTheme == VsTheme.Blue)
            {
                trueBackgroundColor = ElviRioSettings.Default.TrueColorBackgroundBlue;
            }
            else if (_themingManager.CurrentTheme == VsTheme.Dark)
            {
                trueBackgroundColor = ElviRioSettings.Default.TrueColorBackgroundDark;
            }
            HudOptionsViewModel.HudOptions.TrueBackgroundColor = (Color)ColorConverter.ConvertFromString(trueBackgroundColor);
            HudOptionsViewModel.HudOptions.TrueBackgroundBrush = new SolidColorBrush(HudOptionsViewModel.HudOptions.TrueBackgroundColor);
        }

        private void SetSelectedFalseBackgroundBySettings()
        {
            var falseBackgroundColor = ElviRioSettings.Default.FalseColorBackgroundLight;
            if (_themingManager.CurrentTheme == VsTheme.Blue)
            {
                falseBackgroundColor = ElviRioSettings.Default.FalseColorBackgroundBlue;
            }
            else if (_themingManager.CurrentTheme == VsTheme.Dark)
            {
                falseBackgroundColor = ElviRioSettings.Default.FalseColorBackgroundDark;
            }
            HudOptionsViewModel.HudOptions.FalseBackgroundColor = (Color)ColorConverter.ConvertFromString(falseBackgroundColor);
            HudOptionsViewModel.HudOptions.FalseBackgroundBrush = new SolidColorBrush(HudOptionsViewModel.HudOptions.FalseBackgroundColor);
        }
    }
}
