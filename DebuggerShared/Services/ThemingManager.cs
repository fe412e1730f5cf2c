/*
 * Keeps the debugger's fonts, annotation colors and true/false background brushes in step with the
 * active Visual Studio theme, the editor font settings and the ElviRio settings. The constructor
 * reads the current theme, merges a shared resource dictionary into the application resources,
 * fills the three static observable holders, and subscribes to editor format changes and to
 * settings changes. Start adds the theme-change subscription and Dispose removes it. Each update
 * method recomputes its values from CurrentTheme and the settings and writes them into the
 * holders, which data bindings read. Editor item colors are read through DTE and kept in a cache
 * that is emptied whenever the theme changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using SolvaVex.Infrastructure.Common.Services;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Formatting;
using DataValueSharedInterfaces;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Dialogs.Options;

// This file contains the classes that manage the colors of the theme in order to adhere to the active theme.
// 1. ThemingManager itself is an important part of this mechanism as it contain the state about the fonts and brushes, and is updated
// when the VS theme, the editor fonts or the settings change.
// 2. SolvaVexFontsInfo, SolvaVexBooleanColors, SolvaVexAnnotationColors- those are local copies in the state of the ThemingManager, that holds the data as viewmodels so they can be used in dataBindings.
// 3. SharedResources: a resource dictionary merged into the application resources so it can be used by code and XAML.

namespace DebuggerShared.Services
{
    /// <summary>
    /// Manages theme color and font related operations
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IThemingManager))]
    public class ThemingManager : IThemingManager, IStartable, IDisposable
    {
        /// <summary>
        /// maps a theme id to our theme enum
        /// </summary>
        private static readonly IDictionary<Guid, VsTheme> Themes;
        /// <summary>
        /// Scales the editor font size for inline adornments before the point-to-pixel conversion:
        /// an 11 pt editor font gives 11 × 0.85 = 9.35 pt, about 12.47 px.
        /// </summary>
        public const float DEFAULT_FONT_SIZE_RATIO = 0.85f;
        /// <summary>
        /// Cache of DTE color lookups keyed by item name plus the ColorType name, for example
        /// "KeywordBackground"; OnThemeChanged clears it so colors are read again under the new
        /// theme.
        /// </summary>
        private readonly Dictionary<string, Color?> _cachedColors = new Dictionary<string, Color?>();
        private IClassificationFormatMapService _classificationFormatMapService;

        /// <summary>
        /// Theme changed event
        /// </summary>
        public event EventHandler<ThemeChangedEventArgs> ThemeChanged = (_, __) => { };

        /// <summary>
        /// Runs once per type, before any instance exists: it fills the theme table and creates the
        /// static holders, so the instance constructor and any bindings can use them; every
        /// instance writes into these same objects.
        /// </summary>
        static ThemingManager()
        {
            // Only these four theme ids are recognized; GetCurrentTheme maps any other id to
            // VsTheme.Default.
            Themes = new Dictionary<Guid, VsTheme>
            {
                { new Guid("de3dbbcd-f642-433c-8353-8f1df4370aba"), VsTheme.Light },
                { new Guid("1ded0138-47ce-435e-84ef-9ec1f439b749"), VsTheme.Dark },
                { new Guid("a4d6a176-b948-4b29-8c66-53c97a1ed7d0"), VsTheme.Blue },
                { new Guid("a5c004b4-2d4b-494e-bf01-45fc492522c7"), VsTheme.HighContrast },                
            };        

            SolvaVexFonts = new SolvaVexFontsInfo();
            AnnotationColors = new SolvaVexAnnotationColors();
            BooleanColors = new SolvaVexBooleanColors();
        }

        /// <summary>
        /// Any exception in the steps below is logged without UI and ends the constructor early, so
        /// later steps such as the resource merge or the settings subscription are left undone.
        /// </summary>
        [ImportingConstructor]
        public ThemingManager(IVsProperties vsProperties, IClassificationFormatMapService classificationFormatMapService)
        {
            try
            {
                this._classificationFormatMapService = classificationFormatMapService;
                // CurrentTheme must be set before UpdateAnnotationColors and UpdateBooleanColors
                // run below, because both choose their colors by it.
                this.CurrentTheme = GetCurrentTheme();
                // Recomputes fonts whenever the "text" classification format map changes; the
                // handler is a lambda, so it can't be unsubscribed later.
                _classificationFormatMapService.GetClassificationFormatMap("text").ClassificationFormatMappingChanged += (_, __) =>
                {
                    this.UpdateFonts();
                };

                var resourceDictionary = new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/DebuggerShared;component/Visualizer/WatchTree/UI/SharedResources.xaml", UriKind.RelativeOrAbsolute)
                };
                // Merged into the application-wide resources so that XAML and code anywhere in the
                // process can resolve the shared keys.
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);                

                UpdateAnnotationColors();
                UpdateBooleanColors();
                UpdateFonts();
                ElviRioSettings.Default.PropertyChanged += OnElviRioSettings_PropertyChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }


        /// <summary>
        /// Dispatches by the changed setting's name: the font size refreshes fonts, the preset and
        /// the primary or secondary colors for the three themes refresh annotation brushes, and the
        /// true/false backgrounds refresh boolean brushes; any other setting is ignored.
        /// </summary>
        private void OnElviRioSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ElviRioSettings.Default.AnnotationFontSize))
            {
                UpdateFonts();
            }
            else if (e.PropertyName == nameof(ElviRioSettings.Default.SelectedPresetIndex) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.AnnotationPrimaryColorLight) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.AnnotationPrimaryColorBlue) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.AnnotationPrimaryColorDark) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.AnnotationSecondaryColorLight) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.AnnotationSecondaryColorBlue) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.AnnotationSecondaryColorDark))
            {
                UpdateAnnotationColors();
            }
            else if (e.PropertyName == nameof(ElviRioSettings.Default.TrueColorBackgroundLight) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.TrueColorBackgroundBlue) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.TrueColorBackgroundDark) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.FalseColorBackgroundLight) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.FalseColorBackgroundBlue) ||
                     e.PropertyName == nameof(ElviRioSettings.Default.FalseColorBackgroundDark))
            {
                UpdateBooleanColors();
            }
        }

        /// <summary>
        /// start performs registrations related to MEF export part load
        /// </summary>
        public void Start()
        {
            // Until Start runs, CurrentTheme keeps the value read in the constructor and
            // ThemeChanged is never raised.
            VisualStudioEvents.ThemeChanged += OnThemeChanged;
        }

        /// <summary>
        /// per best practice, this export does not need to do anything during IdleIn 
        /// </summary>
        public bool CanWaitForIdle { get { return false; } }

        /// <summary>
        /// Order matters: the cache is cleared and CurrentTheme set before the brushes are rebuilt,
        /// since the color getters and later lookups depend on both, and ThemeChanged is raised
        /// last so subscribers read the new brushes. Fonts are not recomputed here.
        /// </summary>
        private void OnThemeChanged(Object sender, System.EventArgs e)
        {
            _cachedColors.Clear();
            VsTheme newTheme = GetCurrentTheme();
            this.CurrentTheme = newTheme;
            this.UpdateAnnotationColors();
            this.UpdateBooleanColors();
                        
            ThemeChanged(this, new ThemeChangedEventArgs(newTheme));            
        }


        /// <summary>
        /// Static and shared by every instance; the update methods replace these objects' property
        /// values but never the objects themselves, so bindings to them keep working.
        /// </summary>
        static public SolvaVexFontsInfo SolvaVexFonts { get; private set;  }

        static public SolvaVexAnnotationColors AnnotationColors { get; private set; }

        static public SolvaVexBooleanColors BooleanColors { get; private set; }
        
        public VsTheme CurrentTheme { get; private set; }

        private VsTheme GetCurrentTheme()
        {
            try
            {
                // Major versions up to 10 return Default without querying the theme service; an
                // unrecognized id or any exception also yields Default.
                if (VisualStudioServices.GetVisualStudioVersion().Major > 10)
                {
                    
                    Guid themeId = GetCurrentThemeId();
                    VsTheme theme;
                    if (Themes.TryGetValue(themeId, out theme))
                    {
                        return theme;
                    }
                }
                return VsTheme.Default;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Could not determine theme", e);
                return VsTheme.Default;
            }
        }


        private Guid GetCurrentThemeId()
        {
            // Late-bound through dynamic: CurrentTheme.ThemeId is resolved at run time, so a
            // missing member throws here and GetCurrentTheme turns that into Default.
            return (Guid)((dynamic)VisualStudioServices.ThemeColorService).CurrentTheme.ThemeId;
        }

        /// <summary>
        /// Removes the handler that Start added.
        /// </summary>
        public void Dispose()
        {            
            VisualStudioEvents.ThemeChanged -= OnThemeChanged;
        }
        

        #region font and colors

        public Color? GetVisualStudioItemBackground(string coloredItem)
        {
            // The cache key joins the item name with the enum name, so "Keyword" yields
            // "KeywordBackground" here and "KeywordForeground" below, keeping the two apart.
            return _cachedColors.GetOrCreateValue(coloredItem + ColorType.Background, _ => GetVisualStudioColorInternal(coloredItem, ColorType.Background));
        }

        public Color? GetVisualStudioItemForeground(string coloredItem)
        {
            return _cachedColors.GetOrCreateValue(coloredItem + ColorType.Foreground, _ => GetVisualStudioColorInternal(coloredItem, ColorType.Foreground));
        }

        public string GetVisualStudioItemFontFamily()
        {
            try
            {
                return (string)VisualStudioServices.Dte.Properties["FontsAndColors", "TextEditor"].Item("FontFamily").Value;
            }
            catch
            {
                // Bare catch: any failure while reading the DTE property returns this fixed family
                // name.
                return "Consolas";
            }
        }

        public short GetVisualStudioItemFontSize()
        {
            try
            {
                // The value is unboxed straight to short, so a value boxed as any other type
                // throws and the catch returns 11 points.
                return (short)VisualStudioServices.Dte.Properties["FontsAndColors", "TextEditor"].Item("FontSize").Value;
            }
            catch
            {
                return 11;
            }
        }

        /// <summary>
        /// Not wrapped in a try, so DTE exceptions reach the caller; only a null result from
        /// Item(coloredItem) yields null.
        /// </summary>
        private static Color? GetVisualStudioColorInternal(string coloredItem, ColorType colorType)
        {
            var colorableItems = ((FontsAndColorsItems)VisualStudioServices.Dte.Properties["FontsAndColors", "TextEditor"].Item("FontsAndColorsItems").Object).Item(coloredItem);
            if (colorableItems == null)
            {
                return null;
            }
            var color = colorType == ColorType.Background ? colorableItems.Background : colorableItems.Foreground;
            // The packed value holds red in the low byte, green in the next and blue in the third:
            // 0x00FF8000 gives R 0x00, G 0x80, B 0xFF. Any higher byte is dropped and the
            // resulting color is opaque.
            return Color.FromRgb((byte)(color & 0xFF), (byte)((color & 0xFF00) >> 8), (byte)((color & 0xFF0000) >> 16));
        }

        private enum ColorType
        {
            /// <summary>
            /// Background color of the item
            /// </summary>
            Background,
            /// <summary>
            /// Foreground color of the item
            /// </summary>
            Foreground
        }

        /// <summary>
        /// Returned unchanged, with no point-to-pixel conversion, unlike the other two sizes set in
        /// UpdateFonts.
        /// </summary>
        public float AnnotationFontSizeByConfiguration => ElviRioSettings.Default.AnnotationFontSize;

        private void UpdateFonts()
        {
            try
            {
                // With an 11 pt editor font, CodeEditorFontSize becomes 11 × 96/72 ≈ 14.67 px and
                // SolvaVexAdornmentFontSize becomes 9.35 × 96/72 ≈ 12.47 px.
                double fonsize = GetVisualStudioItemFontSize();
                SolvaVexFonts.CodeEditorFontSize = PointsToPixels(fonsize);
                SolvaVexFonts.SolvaVexAdornmentFontSize = PointsToPixels(fonsize * DEFAULT_FONT_SIZE_RATIO);
                SolvaVexFonts.SolvaVexCustomAdornmentFontSize = AnnotationFontSizeByConfiguration;
                SolvaVexFonts.CodeEditorFontFamily = GetVisualStudioItemFontFamily();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("failed to update fonts", e);
            }
        }

        /// <summary>
        /// Update the annotation colors in the scope of ThemingManager, in a form of ObserableValue so can be bound with DataBindings.
        /// </summary>
        private void UpdateAnnotationColors()
        {
            // The preset index is cast straight to PresetType; an index with no matching member
            // still becomes that numeric enum value.
            AnnotationColors.SelectedPreset = (PresetType)ElviRioSettings.Default.SelectedPresetIndex;
            AnnotationColors.UsePrimaryColorForKeyOnStarredValues = ElviRioSettings.Default.UsePrimaryColorForKeyOnStarredValues;
            // New brushes are built on each call; a setting string that ConvertFromString can't
            // parse throws, and nothing in this method catches it.
            AnnotationColors.PrimryForegroundBrush = new SolidColorBrush(GetAnnotationPrimryForeground());
            AnnotationColors.SecondaryForegroundBrush = new SolidColorBrush(GetAnnotationSecondaryForeground());
        }

        /// <summary>
        /// Get the primary annontation color according to the current theme.
        /// </summary>
        /// <returns></returns>
        private Color GetAnnotationPrimryForeground()
        {
            // Light, Blue and Dark read their own settings; HighContrast uses a fixed color, and
            // VsTheme.Default, which covers unknown themes and older versions, falls through to
            // Gray.
            if (CurrentTheme == VsTheme.Light)
            {
                return (Color)ColorConverter.ConvertFromString(ElviRioSettings.Default.AnnotationPrimaryColorLight);
            }
            if (CurrentTheme == VsTheme.Blue)
            {
                return (Color)ColorConverter.ConvertFromString(ElviRioSettings.Default.AnnotationPrimaryColorBlue);
            }
            if (CurrentTheme == VsTheme.Dark)
            {
                return (Color)ColorConverter.ConvertFromString(ElviRioSettings.Default.AnnotationPrimaryColorDark);
            }
            if (CurrentTheme == VsTheme.HighContrast)
            {
                return (Color)ColorConverter.ConvertFromString("yellow");
            }
            return Colors.Gray;
        }

        /// <summary>
        /// Get the secondary annotation color according to the current theme.
        /// </summary>
        /// <returns></returns>
        private Color GetAnnotationSecondaryForeground()
        {
            // Same per-theme choice as the primary color, with DarkGray for VsTheme.Default.
            if (CurrentTheme == VsTheme.Light)
            {
                return (Color)ColorConverter.ConvertFromString(ElviRioSettings.Default.AnnotationSecondaryColorLight);
            }
            if (CurrentTheme == VsTheme.Blue)
            {
                return (Color)ColorConverter.ConvertFromString(ElviRioSettings.Default.AnnotationSecondaryColorBlue);
            }
            if (CurrentTheme == VsTheme.Dark)
            {
                return (Color)ColorConverter.ConvertFromString(ElviRioSettings.Default.AnnotationSecondaryColorDark);
            }
            if (CurrentTheme == VsTheme.HighContrast)
            {
                return (Color)ColorConverter.ConvertFromString("yellow");
            }
            return Colors.DarkGray;
        }


        /// <summary>
        /// Update the boolean colors in the scope of ThemingManager in a form of ObserableValue so can be bound with DataBindings.
        /// </summary>
        private void UpdateBooleanColors()
        {
            // Each call assigns new brushes to the shared holder, even when the resolved colors
            // are the same as before.
            BooleanColors.TrueBackgroundBrush = new SolidColorBrush(GetTrueBackground());
            BooleanColors.FalseBackgroundBrush = new SolidColorBrush(GetFalseBackground());
        }

        /// <summary>
        /// Get the background color of "True" values according to the current theme.
        /// </summary>
        /// <returns></returns>
        private Color GetTrueBackground()
        {
            // High contrast and VsTheme.Default both end in green, one by parsing the name and one
            // from Colors.
            if (CurrentTheme == VsTheme.Light)
            {
                return (Color) ColorConverter.ConvertFromString(ElviRioSettings.Default.TrueColorBackgroundLight);
            }
            if (CurrentTheme == VsTheme.Blue)
            {
                return (Color) ColorConverter.ConvertFromString(ElviRioSettings.Default.TrueColorBackgroundBlue);
            }
            if (CurrentTheme == VsTheme.Dark)
            {
                return (Color) ColorConverter.ConvertFromString(ElviRioSettings.Default.TrueColorBackgroundDark);
            }
            if (CurrentTheme == VsTheme.HighContrast)
            {
                return (Color) ColorConverter.ConvertFromString("green");
            }
            return Colors.Green;
        }


        /// <summary>
        /// Get the background color of "False" values according to the current theme.
        /// </summary>
        /// <returns></returns>
        private Color GetFalseBackground()
        {
            // Mirrors GetTrueBackground using the False settings, with red for both high contrast
            // and VsTheme.Default.
            if (CurrentTheme == VsTheme.Light)
            {
                return (Color) ColorConverter.ConvertFromString(ElviRioSettings.Default.FalseColorBackgroundLight);
            }
            if (CurrentTheme == VsTheme.Blue)
            {
                return (Color) ColorConverter.ConvertFromString(ElviRioSettings.Default.FalseColorBackgroundBlue);
            }
            if (CurrentTheme == VsTheme.Dark)
            {
                return (Color) ColorConverter.ConvertFromString(ElviRioSettings.Default.FalseColorBackgroundDark);
            }
            if (CurrentTheme == VsTheme.HighContrast)
            {
                return (Color) ColorConverter.ConvertFromString("red");
            }
            return Colors.Red;
        }


        /// <summary>
        /// Converts points to pixels according to the formula  px = pt * 96/72
        /// See MSDN: http://msdn.microsoft.com/en-us/library/aa969751.aspx
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static double PointsToPixels(double points) => points * (96.0 / 72);

        #endregion
    }

    /// <summary>
    /// Observable holder of the four font values written by UpdateFonts; each setter stores the
    /// value and raises PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public class SolvaVexFontsInfo : ObservableObject
    {
        private double _codeEditorFontSize;
        private double _solvaVexAdornmentFontSize;
        private double _solvaVexCustomAdornmentFontSize;
        private string _codeEditorFontFamily;

        /// <summary>
        /// The font size we use for the code editor
        /// </summary>
        public double CodeEditorFontSize
        {
            get { return _codeEditorFontSize; }
            // Only code in this assembly can set the editor size; the other three setters are
            // public.
            internal set
            {
                _codeEditorFontSize = value;
                RaisePropertyChanged(nameof(CodeEditorFontSize));
            }
        }

        /// <summary>
        /// The font size of the inline annotations
        /// </summary>
        public double SolvaVexAdornmentFontSize
        {
            get { return _solvaVexAdornmentFontSize; }
            set
            {
                _solvaVexAdornmentFontSize = value;
                RaisePropertyChanged(nameof(SolvaVexAdornmentFontSize));
            }
        }    
        
        public double SolvaVexCustomAdornmentFontSize
        {
            get { return _solvaVexCustomAdornmentFontSize; }
            set
            {
                _solvaVexCustomAdornmentFontSize = value;
                RaisePropertyChanged(nameof(SolvaVexCustomAdornmentFontSize));
            }
        }

        public string CodeEditorFontFamily
        {
            get { return _codeEditorFontFamily; }
            set
            {
                _codeEditorFontFamily = value;
                RaisePropertyChanged(nameof(CodeEditorFontFamily));
            }
        }

    }

    /// <summary>
    /// Holder for the true/false background brushes written by UpdateBooleanColors; both setters
    /// are internal and go through the base class Set with their backing field.
    /// </summary>
    public class SolvaVexBooleanColors : ObservableObject
    {

        private SolidColorBrush _trueBackgroundBrush;

        private SolidColorBrush _falseBackgroundBrush;

        /// <summary>
        /// The brush for true when annotating True-False properties
        /// </summary>

        public SolidColorBrush TrueBackgroundBrush
        {
            get { return _trueBackgroundBrush; }
            internal set { Set(ref _trueBackgroundBrush, value); }
        }

        /// <summary>
        /// The brush for false when annotating True-False properties
        /// </summary>
        public SolidColorBrush FalseBackgroundBrush
        {
            get { return _falseBackgroundBrush; }
            internal set { Set(ref _falseBackgroundBrush, value); }
        }

    }

    /// <summary>
    /// Holder for the annotation preset, the starred-key flag and the two foreground brushes, all
    /// written together by UpdateAnnotationColors.
    /// </summary>
    public class SolvaVexAnnotationColors : ObservableObject
    {       
        private PresetType _selectedPreset;
        private bool _usePrimaryColorForKeyOnStarredValues;
        private SolidColorBrush _primryForegroundBrush;
        private SolidColorBrush _secondaryForegroundBrush;

        /// <summary>
        /// The annotation color preset
        /// </summary>
        public PresetType SelectedPreset
        {
            get { return _selectedPreset; }
            internal set { Set(ref _selectedPreset, value); }
        }

        /// <summary>
        /// Are we using the primary color for the values that are starred
        /// </summary>
        public bool UsePrimaryColorForKeyOnStarredValues
        {
            get { return _usePrimaryColorForKeyOnStarredValues; }
            internal set { Set(ref _usePrimaryColorForKeyOnStarredValues, value); }
        }

        /// <summary>
        /// The primary solvavex annotations font color
        /// </summary>
        public SolidColorBrush PrimryForegroundBrush
        {
            get { return _primryForegroundBrush; }
            internal set { Set(ref _primryForegroundBrush, value); }
        }

        /// <summary>
        /// The secondary (greyed out) solvavex annotations foreground color
        /// </summary>
        public SolidColorBrush SecondaryForegroundBrush
        {
            get { return _secondaryForegroundBrush; }
            internal set { Set(ref _secondaryForegroundBrush, value); }
        }
    }
}
