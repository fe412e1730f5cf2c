/*
 * Backs an options dialog where the user sets how debugger annotations look: a preset (Classic,
 * Minimal or Custom), font size, four colors, corner style, maximum expression width, position
 * above or under the line, and whether starred values use the primary color for their key. Each
 * edit is written to the ElviRioSettings object passed in and to one static HudOptionsSharedState
 * that every instance shares. Any manual edit switches the preset to Custom, while choosing
 * Classic or Minimal pushes that preset's values into every property. Two flags keep these paths
 * from feeding back into each other. The constructor builds the option lists, loads the stored
 * preset or the saved custom values, and then copies the resulting selections into the shared
 * state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Themes;

namespace DebuggerShared.Visualizer.Dialogs.Options
{
	/// <summary>
	/// Each property setter acts only when Set reports that the stored value changed, so assigning
	/// the current selection again writes nothing and does not switch the preset.
	/// </summary>
	internal class HudOptionsViewModel : ObservableObject
	{

		#region Consts

		/// <summary>
		/// Display names for the three entries of HudPresets, in list order.
		/// </summary>
		private const string CLASSIC_PRESET_DISPLAY = "Classic";
		private const string MINIMAL_PRESET_DISPLAY = "Minimalistic";
		private const string CUSTOM_PRESET_DISPLAY = "Custom";

		/// <summary>
		/// The Classic and Minimal constants differ only in the starred-key color flag and the font
		/// size (12 against 10). Width (450), position (above the line) and corner style (Round)
		/// are the same for both presets.
		/// </summary>
		private const bool CLASSIC_USE_PRIMARY_COLOR_FOR_KEY_ON_STARRED_VALUES = false;
		private const bool MINIMAL_USE_PRIMARY_COLOR_FOR_KEY_ON_STARRED_VALUES = true;

		private const int CLASSIC_ANNOTATION_FONT_SINE = 12;
		private const int MINIMAL_ANNOTATION_FONT_SINE = 10;

		private const int CLASSIC_ANNOTATION_MAX_WIDTH = 450;
		private const int MINIMAL_ANNOTATION_MAX_WIDTH = 450;

		private const bool CLASSIC_ANNOTATION_ABOVE_LINE = true;
		private const bool MIMINAL_ANNOTATION_ABOVE_LINE = true;

		/// <summary>
		/// Corner style applied by each preset through SelectedCornerStyle; both presets use Round.
		/// </summary>
		private static AnnotationCornerStyleType CLASSIC_CORNER_STYLE = AnnotationCornerStyleType.Round;
		private static AnnotationCornerStyleType MIMINAL_CORNER_STYLE = AnnotationCornerStyleType.Round;

		#endregion

		#region Private Attributes

		/// <summary>
		/// Settings object that the dialog edits. Setters and color handlers write into it whenever
		/// _updateSettings reads true.
		/// </summary>
		private readonly ElviRioSettings _tempSettings;
		/// <summary>
		/// Used to decide which of the Light, Blue or Dark color strings in the settings is read
		/// and written.
		/// </summary>
		private readonly IThemingManager _themingManager;

		private PresetMetaDataViewModel _selectedHudPreset;
		private bool _usePrimaryColorForKeyOnOnStarredValues;
		private FontSizeViewModel _selectedFontSize;
		private string _fontSizeText;
		private readonly ColorSelectorViewModel _primaryColorSelector;
		private readonly ColorSelectorViewModel _secondaryColorSelector;
		private CornerStyleViewModel _selectedCorner;
		private AnnotationPositionViewModel _selectedAnnotationPosition;
		/// <summary>
		/// Slider bounds for MaxExpressionWidth, set once in the constructor to 0 and 800.
		/// </summary>
		private int _maximumExpressionWidthUpperValue;
		private int _minimumExpressionWidthLowerValue;
		private int _maxExpressionWidth;
		private readonly ColorSelectorViewModel _trueBackgroundColorSelector;
		private readonly ColorSelectorViewModel _falseBackgroundColorSelector;

		private readonly HudOptionPreviewViewModel _hudOptionPreviewViewModel;

		/// <summary>
		/// Static, so every instance of this view model writes into the same shared state object.
		/// </summary>
		private static readonly HudOptionsSharedState _hudOptions = new HudOptionsSharedState();

		/// <summary>
		/// When this reads false, setters and color handlers change only the view model and do not
		/// write to _tempSettings or HudOptions. It is toggled while saved custom values are loaded
		/// so they are not written straight back.
		/// </summary>
		private readonly DisposableBooleanFlag _updateSettings = true;

		/// <summary>
		/// When true, a user edit switches the preset to Custom, and choosing a named preset
		/// applies its values. Every such step runs inside a ToggleIfDefault scope, and
		/// OnSelectedPresetChanged returns early when the flag reads false. This keeps a preset
		/// from pushing values that then reset it to Custom, and keeps a switch to Custom from
		/// applying a preset again.
		/// </summary>
		private readonly DisposableBooleanFlag _updatePropertiesByPreset = true;

		#endregion

		#region Constructors

		public HudOptionsViewModel(ElviRioSettings tempSettings)
		{
			// Every setter writes through _tempSettings, so a null value is rejected before
			// anything else is built.
			if (tempSettings == null)
				throw new ArgumentNullException(nameof(tempSettings));

			_tempSettings = tempSettings;

			_hudOptionPreviewViewModel = new HudOptionPreviewViewModel();

			_themingManager = VisualStudioServices.ComponentModel.GetService<IThemingManager>();

			HudPresets = new ObservableCollection<PresetMetaDataViewModel>
			{
				new PresetMetaDataViewModel(PresetType.Classic, CLASSIC_PRESET_DISPLAY),
				new PresetMetaDataViewModel(PresetType.Minimal, MINIMAL_PRESET_DISPLAY),
				new PresetMetaDataViewModel(PresetType.Custom, CUSTOM_PRESET_DISPLAY)
			};

			// Sizes 6 through 24 inclusive, which gives 19 entries. The FontSize setter can select
			// only these values, and FontSizeText checks the same 6 to 24 range.
			FontSizeCollection = new ObservableCollection<FontSizeViewModel>();
			for (var i = 6; i <= 24; i++)
			{
				FontSizeCollection.Add(new FontSizeViewModel(i));
			}

			_primaryColorSelector = new ColorSelectorViewModel();
			// Each selector gets five fixed swatches from theme resources: the Classic color, the
			// Minimal color and three other colors. The custom color starts as the Classic color.
			// The preset methods later select the Classic or Minimal color by the same resource
			// keys.
			PrimaryColorSelector.ColorOption1 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorClassicOptionColorKey]);
			PrimaryColorSelector.ColorOption2 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorMiminalOptionColorKey]);
			PrimaryColorSelector.ColorOption3 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorOption1ColorKey]);
			PrimaryColorSelector.ColorOption4 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorOption2ColorKey]);
			PrimaryColorSelector.ColorOption5 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorOption3ColorKey]);
			PrimaryColorSelector.CustomColor = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorClassicOptionColorKey]);
			// The handler is attached before a preset is applied further down. Any ColorChanged
			// raised while a preset sets its colors therefore reaches the settings and the shared
			// state.
			_primaryColorSelector.ColorChanged += OnPrimaryColorSelectorColorChanged;

			_secondaryColorSelector = new ColorSelectorViewModel();
			SecondaryColorSelector.ColorOption1 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorClassicOptionColorKey]);
			SecondaryColorSelector.ColorOption2 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorMiminalOptionColorKey]);
			SecondaryColorSelector.ColorOption3 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorOption1ColorKey]);
			SecondaryColorSelector.ColorOption4 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorOption2ColorKey]);
			SecondaryColorSelector.ColorOption5 = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorOption3ColorKey]);
			SecondaryColorSelector.CustomColor = new ColorViewModel((Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorClassicOptionColorKey]);
			_secondaryColorSelector.ColorChanged += OnSecondaryColorSelectorColorChanged;

			CornerStyleOptions = new ObservableCollection<CornerStyleViewModel>
			{
				new CornerStyleViewModel(AnnotationCornerStyleType.Round, "Round"),
				new CornerStyleViewModel(AnnotationCornerStyleType.Trapeze, "Trapeze"),
				new CornerStyleViewModel(AnnotationCornerStyleType.Square, "Square"),
			};

			// Bounds exposed for a slider. The MaxExpressionWidth setter does not enforce them
			// itself.
			MinimumExpressionWidthLowerValue = 0;
			MaximumExpressionWidthUpperValue = 800;

			AnnotationPositions = new ObservableCollection<AnnotationPositionViewModel>
			{
				new AnnotationPositionViewModel(AnnotationPositionType.AboveLine, "Above Line"),
				new AnnotationPositionViewModel(AnnotationPositionType.UnderLine, "Under Line")
			};

			_trueBackgroundColorSelector = new ColorSelectorViewModel();
			TrueBackgroundColorSelector.ColorOption1 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundClassicOptionColorKey]);
			TrueBackgroundColorSelector.ColorOption2 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundMiminalOptionColorKey]);
			TrueBackgroundColorSelector.ColorOption3 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundOption1ColorKey]);
			TrueBackgroundColorSelector.ColorOption4 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundOption2ColorKey]);
			TrueBackgroundColorSelector.ColorOption5 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundOption3ColorKey]);
			TrueBackgroundColorSelector.CustomColor = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundClassicOptionColorKey]);
			_trueBackgroundColorSelector.ColorChanged += OnTrueBackgroundColorSelectorColorChanged;

			_falseBackgroundColorSelector = new ColorSelectorViewModel();
			FalseBackgroundColorSelector.ColorOption1 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundClassicOptionColorKey]);
			FalseBackgroundColorSelector.ColorOption2 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundMiminalOptionColorKey]);
			FalseBackgroundColorSelector.ColorOption3 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundOption1ColorKey]);
			FalseBackgroundColorSelector.ColorOption4 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundOption2ColorKey]);
			FalseBackgroundColorSelector.ColorOption5 = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundOption3ColorKey]);
			FalseBackgroundColorSelector.CustomColor = new ColorViewModel((Color) Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundClassicOptionColorKey]);
			_falseBackgroundColorSelector.ColorChanged += OnFalseBackgroundColorSelectorColorChanged;

			// For Custom, the saved individual values are reloaded. For Classic or Minimal, the
			// preset constants are applied again and written into the settings through the normal
			// setters.
			var presetType = (PresetType)_tempSettings.SelectedPresetIndex;
			if (presetType == PresetType.Custom)
			{
				SetCustomPresetFromConfiguration();
			}
			else
			{
				SetPreset(presetType);
			}

			// Must run after the selection is set up. The Custom load runs with _updateSettings
			// off, so nothing reaches HudOptions there; this call copies every current selection
			// into the shared state in one pass. It reads SelectedFontSize, SelectedCorner,
			// SelectedAnnotationPosition and the four selected colors, so all of them must be set
			// by this point.
			InitializeSharedState();
		}

		#endregion


		public ObservableCollection<PresetMetaDataViewModel> HudPresets { get; private set; }

		/// <summary>
		/// Bound to the preset list. A change stores the preset's enum value as the settings index,
		/// then lets OnSelectedPresetChanged apply Classic or Minimal values.
		/// </summary>
		public PresetMetaDataViewModel SelectedHudPreset
		{
			get { return _selectedHudPreset; }
			set
			{
				if (Set(ref _selectedHudPreset, value))
				{
					if (_updateSettings)
						_tempSettings.SelectedPresetIndex = (int)value.Preset;
							
					OnSelectedPresetChanged(value);
				}
			}
		}

		/// <summary>
		/// Stored under the settings property UsePrimaryColorForKeyOnStarredValues; the extra "On"
		/// in this property's name is not part of the stored name.
		/// </summary>
		public bool UsePrimaryColorForKeyOnOnStarredValues
		{
			get { return _usePrimaryColorForKeyOnOnStarredValues; }
			set
			{
				if (Set(ref _usePrimaryColorForKeyOnOnStarredValues, value))
				{
					if (_updateSettings)
						_tempSettings.UsePrimaryColorForKeyOnStarredValues = value;

					// A manual change moves the preset list to Custom. Under a preset application
					// the flag reads false, so this step is skipped.
					if (_updatePropertiesByPreset)
					{
						using (_updatePropertiesByPreset.ToggleIfDefault())
							SetPreset(PresetType.Custom);
					}
				}

			}
		}

		#region FontSize

		public ObservableCollection<FontSizeViewModel> FontSizeCollection { get; private set; }

		/// <summary>
		/// Maps between an int and an entry of FontSizeCollection. First throws if no entry
		/// matches, so any value outside 6 to 24 throws here, including a stored size loaded from
		/// the settings.
		/// </summary>
		private int FontSize
		{
			get { return SelectedFontSize.FontSize; }
			set
			{
				var fontSize = FontSizeCollection.First(fs => fs.FontSize == value);
				SelectedFontSize = fontSize;
			}
		}

		public FontSizeViewModel SelectedFontSize
		{
			get { return _selectedFontSize; }
			set
			{
				// An incoming null is dropped while the current selection is still one of the
				// collection's entries, so the selection and the settings keep their last valid
				// size.
				if (_selectedFontSize != null && value == null && FontSizeCollection.Contains(_selectedFontSize))
				{
					return;
				}

				if (Set(ref _selectedFontSize, value))
				{
					// Keeps the typed-text field in step with the selection. The backing field is
					// set directly so the parsing in the FontSizeText setter is bypassed.
					_fontSizeText = _selectedFontSize?.Display;
					RaisePropertyChanged(nameof(FontSizeText));
					if (_updateSettings)
					{
						_tempSettings.AnnotationFontSize = value.FontSize;
						HudOptions.FontSize = value.FontSize;
					}

					if (_updatePropertiesByPreset)
					{
						using (_updatePropertiesByPreset.ToggleIfDefault())
							SetPreset(PresetType.Custom);
					}
				}
			}
		}

		/// <summary>
		/// Accepts typed text with an optional "px" suffix. For example, "14px" becomes "14",
		/// parses to 14 and selects the 14 entry, which then resets the text from that entry's
		/// Display. "30", "abc" or null fail the parse or the range check and take the else branch.
		/// </summary>
		public string FontSizeText
		{
			get { return _fontSizeText; }
			set
			{
				var fontSizeText = value;
				var percentage = "px";

				if (value?.EndsWith(percentage) == true)
					fontSizeText = value.Remove(value.Length - percentage.Length, percentage.Length);

				int fontSize;
				if (int.TryParse(fontSizeText, out fontSize) && 6 <= fontSize && fontSize <= 24)
				{
					FontSize = fontSize;
				}
				else
				{
					// Rejected input puts the text back to the current selection's display and
					// raises the change so a bound text box shows it again.
					_fontSizeText = SelectedFontSize?.Display;
					RaisePropertyChanged(nameof(FontSizeText));
				}
			}
		}
		#endregion

		#region ColoredPropertiesSelection

		public ColorSelectorViewModel PrimaryColorSelector { get { return _primaryColorSelector; } }
		public ColorSelectorViewModel SecondaryColorSelector { get { return _secondaryColorSelector; } }

		public ObservableCollection<CornerStyleViewModel> CornerStyleOptions { get; private set; }

		/// <summary>
		/// Maps an enum value to one of the three entries in CornerStyleOptions. First throws if no
		/// entry matches, for example when a stored corner index casts to a value not in the list.
		/// </summary>
		private AnnotationCornerStyleType SelectedCornerStyle
		{
			get { return SelectedCorner.AnnotationCornerStyle; }
			set
			{
				var cornerStyle = CornerStyleOptions.First(cs => cs.AnnotationCornerStyle == value);
				SelectedCorner = cornerStyle;
			}
		}

		public CornerStyleViewModel SelectedCorner
		{
			get { return _selectedCorner; }
			set
			{
				if (Set(ref _selectedCorner, value))
				{
					if (_updateSettings)
					{
						// Stored as the enum's int value and read back with a cast in
						// SetCustomPresetFromConfiguration.
						_tempSettings.AnnotationCornerIndex = (int)value.AnnotationCornerStyle;
						HudOptions.AnnotationCornerStyle = value.AnnotationCornerStyle;
					}

					if (_updatePropertiesByPreset)
					{
						using (_updatePropertiesByPreset.ToggleIfDefault())
							SetPreset(PresetType.Custom);
					}
				}
			}
		}
		#endregion

		#region MaxExpressionWidth

		public int MaximumExpressionWidthUpperValue
		{
			get { return _maximumExpressionWidthUpperValue; }
			private set { Set(ref _maximumExpressionWidthUpperValue, value); }
		}

		public int MinimumExpressionWidthLowerValue
		{
			get { return _minimumExpressionWidthLowerValue; }
			private set { Set(ref _minimumExpressionWidthLowerValue, value); }
		}

		/// <summary>
		/// Not clamped to the lower and upper bounds, so any int assigned here is written to the
		/// settings and the shared state.
		/// </summary>
		public int MaxExpressionWidth
		{
			get { return _maxExpressionWidth; }
			set
			{
				if (Set(ref _maxExpressionWidth, value))
				{
					if (_updateSettings)
					{
						_tempSettings.MaxExpressionWidth = value;
						HudOptions.MaxExpressionWidth = value;
					}

					if (_updatePropertiesByPreset)
					{
						using (_updatePropertiesByPreset.ToggleIfDefault())
							SetPreset(PresetType.Custom);
					}
				}
			}
		}

		#endregion

		public ObservableCollection<AnnotationPositionViewModel> AnnotationPositions { get; private set; }

		/// <summary>
		/// Maps a bool to one of the two position entries: true selects Above Line and false
		/// selects Under Line.
		/// </summary>
		private bool IsAnnotationAboveLine
		{
			get { return SelectedAnnotationPosition.AnnotationPosition == AnnotationPositionType.AboveLine; }
			set
			{
				if (value)
				{
					SelectedAnnotationPosition = AnnotationPositions.First(a => a.AnnotationPosition == AnnotationPositionType.AboveLine);
				}
				else
				{
					SelectedAnnotationPosition = AnnotationPositions.First(a => a.AnnotationPosition == AnnotationPositionType.UnderLine);
				}
			}
		}

		public AnnotationPositionViewModel SelectedAnnotationPosition
		{
			get { return _selectedAnnotationPosition; }
			set
			{
				// Unlike the other setters, this one writes the settings and the shared state
				// without checking _updateSettings. Position changes are therefore written even
				// while custom values are being loaded.
				if (Set(ref _selectedAnnotationPosition, value))
				{
					if (value.AnnotationPosition == AnnotationPositionType.AboveLine)
					{
						_tempSettings.SimplifyBoxesShouldBeAboveLine = true;
						HudOptions.IsAnnotationAboveLine = true;
					}
					else
					{
						_tempSettings.SimplifyBoxesShouldBeAboveLine = false;
						HudOptions.IsAnnotationAboveLine = false;
					}

					if (_updatePropertiesByPreset)
					{
						using (_updatePropertiesByPreset.ToggleIfDefault())
							SetPreset(PresetType.Custom);
					}
				}
			}
		}

		public ColorSelectorViewModel TrueBackgroundColorSelector { get { return _trueBackgroundColorSelector; } }
		public ColorSelectorViewModel FalseBackgroundColorSelector { get { return _falseBackgroundColorSelector; } }

		public HudOptionPreviewViewModel PreviewViewModel { get { return _hudOptionPreviewViewModel; } }

		public static HudOptionsSharedState HudOptions { get { return _hudOptions; } }

		/// <summary>
		/// Each brush is a new SolidColorBrush built from the selector's current color, so the
		/// stored color and brush always match.
		/// </summary>
		private void InitializeSharedState()
		{
			HudOptions.FontSize = FontSize;
			HudOptions.AnnotationCornerStyle = SelectedCornerStyle;
			HudOptions.MaxExpressionWidth = MaxExpressionWidth;
			HudOptions.IsAnnotationAboveLine = IsAnnotationAboveLine;

			HudOptions.PrimaryColor = PrimaryColorSelector.SelectedColor.Color;
			HudOptions.PrimaryBrush = new SolidColorBrush(PrimaryColorSelector.SelectedColor.Color);

			HudOptions.SecondaryColor = SecondaryColorSelector.SelectedColor.Color;
			HudOptions.SecondaryBrush = new SolidColorBrush(SecondaryColorSelector.SelectedColor.Color);

			HudOptions.TrueBackgroundColor = TrueBackgroundColorSelector.SelectedColor.Color;
			HudOptions.TrueBackgroundBrush = new SolidColorBrush(TrueBackgroundColorSelector.SelectedColor.Color);

			HudOptions.FalseBackgroundColor = FalseBackgroundColorSelector.SelectedColor.Color;
			HudOptions.FalseBackgroundBrush = new SolidColorBrush(FalseBackgroundColorSelector.SelectedColor.Color);
		}

		/// <summary>
		/// Both flags are toggled for the whole load. SetPreset(Custom) runs first so the list
		/// shows Custom; OnSelectedPresetChanged sees the flag off and applies no preset. Each
		/// value read from the settings is then assigned without being written back and without
		/// switching the preset.
		/// </summary>
		private void SetCustomPresetFromConfiguration()
		{
			using (_updateSettings.ToggleIfDefault())
			{
				using (_updatePropertiesByPreset.ToggleIfDefault())
				{
					SetPreset(PresetType.Custom);

					FontSize = _tempSettings.AnnotationFontSize;                    
					SetSelectedPrimaryColorBySettings();					
					SetSelectedSecondaryColorBySettings();                    
					SelectedCornerStyle = (AnnotationCornerStyleType)_tempSettings.AnnotationCornerIndex;
					MaxExpressionWidth = _tempSettings.MaxExpressionWidth;						
					IsAnnotationAboveLine = _tempSettings.SimplifyBoxesShouldBeAboveLine;
					UsePrimaryColorForKeyOnOnStarredValues = _tempSettings.UsePrimaryColorForKeyOnStarredValues;
					SetSelectedTrueBackgroundBySettings();					
					SetSelectedFalseBackgroundBySettings();
				}
			}
		}

		/// <summary>
		/// First finds a match for every PresetType value used here, because HudPresets holds
		/// Classic, Minimal and Custom.
		/// </summary>
		private void SetPreset(PresetType selectedPresetType)
		{
			//Set to the proper property, below to be bound to the Combo Box
			SelectedHudPreset = HudPresets.First(p => p.Preset == selectedPresetType);
		}

		/// <summary>
		/// Custom has no branch, so choosing it keeps the current values. The early return stops a
		/// preset from being applied when the change to Custom comes from an individual edit or
		/// from loading settings.
		/// </summary>
		private void OnSelectedPresetChanged(PresetMetaDataViewModel currentPreset)
		{
			if (!_updatePropertiesByPreset)
				return;
			using (_updatePropertiesByPreset.ToggleIfDefault())
			{
				if (currentPreset.Preset == PresetType.Classic)
				{
					OnClassicPresetSelected();
				}
				else if (currentPreset.Preset == PresetType.Minimal)
				{
					OnMinimalPresetSelected();
				}
			}
		}

		/// <summary>
		/// Runs with _updatePropertiesByPreset toggled by OnSelectedPresetChanged, so none of these
		/// assignments switch the list back to Custom. With _updateSettings on, each value is also
		/// written into the settings.
		/// </summary>
		private void OnClassicPresetSelected()
		{
			UsePrimaryColorForKeyOnOnStarredValues = CLASSIC_USE_PRIMARY_COLOR_FOR_KEY_ON_STARRED_VALUES;
			FontSize = CLASSIC_ANNOTATION_FONT_SINE;

			var primaryColor = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorClassicOptionColorKey];
			PrimaryColorSelector.SetSelectedColor(primaryColor);

			var secondaryColor = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorClassicOptionColorKey];
			SecondaryColorSelector.SetSelectedColor(secondaryColor);

			SelectedCornerStyle = CLASSIC_CORNER_STYLE;
			MaxExpressionWidth = CLASSIC_ANNOTATION_MAX_WIDTH;
			IsAnnotationAboveLine = CLASSIC_ANNOTATION_ABOVE_LINE;

			var trueBackground = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundClassicOptionColorKey];
			TrueBackgroundColorSelector.SetSelectedColor(trueBackground);

			var falseBackground = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundClassicOptionColorKey];
			FalseBackgroundColorSelector.SetSelectedColor(falseBackground);
		}

		/// <summary>
		/// Same sequence as the Classic method, but it uses the Minimal constants and the Minimal
		/// resource keys.
		/// </summary>
		private void OnMinimalPresetSelected()
		{
			UsePrimaryColorForKeyOnOnStarredValues = MINIMAL_USE_PRIMARY_COLOR_FOR_KEY_ON_STARRED_VALUES;			
			FontSize = MINIMAL_ANNOTATION_FONT_SINE;
			
			var primaryColor = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationPrimaryColorMiminalOptionColorKey];
			PrimaryColorSelector.SetSelectedColor(primaryColor);

			var secondaryColor = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.AnnotationSecondaryColorMiminalOptionColorKey];
			SecondaryColorSelector.SetSelectedColor(secondaryColor);

			SelectedCornerStyle = MIMINAL_CORNER_STYLE;
			MaxExpressionWidth = MINIMAL_ANNOTATION_MAX_WIDTH;
			IsAnnotationAboveLine = MIMINAL_ANNOTATION_ABOVE_LINE;

			var trueBackground = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.TrueStatementBackgroundMiminalOptionColorKey];
			TrueBackgroundColorSelector.SetSelectedColor(trueBackground);

			var falseBackground = (Color)Application.Current.Resources[ThemeResourcesOptionsWindow.FalseStatementBackgroundMiminalOptionColorKey];
			FalseBackgroundColorSelector.SetSelectedColor(falseBackground);
		}


		/// <summary>
		/// The Light string is the fallback, so any theme other than Blue or Dark reads the Light
		/// value.
		/// </summary>
		private void SetSelectedPrimaryColorBySettings()
		{
			string annotationPrimaryColorString = _tempSettings.AnnotationPrimaryColorLight;
			if (_themingManager.CurrentTheme == VsTheme.Blue)
			{
				annotationPrimaryColorString = _tempSettings.AnnotationPrimaryColorBlue;
			}
			else if (_themingManager.CurrentTheme == VsTheme.Dark)
			{
				annotationPrimaryColorString = _tempSettings.AnnotationPrimaryColorDark;
			}
			// ConvertFromString reads the form that the handlers below store from
			// Color.ToString(), for example "#FF3366CC", back into a Color. The cast then unboxes
			// that result.
			var annotationPrimaryColor = (Color)ColorConverter.ConvertFromString(annotationPrimaryColorString);
			PrimaryColorSelector.SetSelectedColor(annotationPrimaryColor);
		}

		private void SetSelectedSecondaryColorBySettings()
		{
			string annotationSecondaryColorString = _tempSettings.AnnotationSecondaryColorLight;
			if (_themingManager.CurrentTheme == VsTheme.Blue)
			{
				annotationSecondaryColorString = _tempSettings.AnnotationSecondaryColorBlue;
			}
			else if (_themingManager.CurrentTheme == VsTheme.Dark)
			{
				annotationSecondaryColorString = _tempSettings.AnnotationSecondaryColorDark;
			}
			var annotationSecondaryColor = (Color)ColorConverter.ConvertFromString(annotationSecondaryColorString);
			SecondaryColorSelector.SetSelectedColor(annotationSecondaryColor);
		}

		private void SetSelectedTrueBackgroundBySettings()
		{
			string trueColorBackgroundString = _tempSettings.TrueColorBackgroundLight;
			if (_themingManager.CurrentTheme == VsTheme.Blue)
			{
				trueColorBackgroundString = _tempSettings.TrueColorBackgroundBlue;
			}
			else if (_themingManager.CurrentTheme == VsTheme.Dark)
			{
				trueColorBackgroundString = _tempSettings.TrueColorBackgroundDark;
			}

			var color = (Color)ColorConverter.ConvertFromString(trueColorBackgroundString);
			TrueBackgroundColorSelector.SetSelectedColor(color);
		}

		private void SetSelectedFalseBackgroundBySettings()
		{
			string falseColorBackgroundString = _tempSettings.FalseColorBackgroundLight;
			if (_themingManager.CurrentTheme == VsTheme.Blue)
			{
				falseColorBackgroundString = _tempSettings.FalseColorBackgroundBlue;
			}
			else if (_themingManager.CurrentTheme == VsTheme.Dark)
			{
				falseColorBackgroundString = _tempSettings.FalseColorBackgroundDark;
			}

			var color = (Color)ColorConverter.ConvertFromString(falseColorBackgroundString);
			FalseBackgroundColorSelector.SetSelectedColor(color);
		}

		/// <summary>
		/// Stores the new color only under the current theme's key, and only for Light, Blue or
		/// Dark; any other theme leaves the settings unchanged. A null color is stored as a null
		/// string, and the shared state gets Transparent with a null brush.
		/// </summary>
		private void OnPrimaryColorSelectorColorChanged(object sender, ColorChangedEventArgs e)
		{
			if (_updateSettings)
			{
				if (_themingManager.CurrentTheme == VsTheme.Light)
				{
					_tempSettings.AnnotationPrimaryColorLight = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Blue)
				{
					_tempSettings.AnnotationPrimaryColorBlue = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Dark)
				{
					_tempSettings.AnnotationPrimaryColorDark = e.NewColor?.ToString();
				}

				HudOptions.PrimaryColor = e.NewColor ?? Colors.Transparent;
				HudOptions.PrimaryBrush = e.NewColor != null ? new SolidColorBrush(e.NewColor.Value) : null;
			}

			// A color pick made by hand switches the preset to Custom. A color set by a preset
			// arrives with the flag off and leaves the preset as it is.
			if (_updatePropertiesByPreset)
			{
				using (_updatePropertiesByPreset.ToggleIfDefault())
					SetPreset(PresetType.Custom);
			}
		}

		/// <summary>
		/// Same steps as the primary handler, but for the secondary color keys and the shared
		/// secondary color and brush.
		/// </summary>
		private void OnSecondaryColorSelectorColorChanged(object sender, ColorChangedEventArgs e)
		{
			if (_updateSettings)
			{
				if (_themingManager.CurrentTheme == VsTheme.Light)
				{
					_tempSettings.AnnotationSecondaryColorLight = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Blue)
				{
					_tempSettings.AnnotationSecondaryColorBlue = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Dark)
				{
					_tempSettings.AnnotationSecondaryColorDark = e.NewColor?.ToString();
				}

				HudOptions.SecondaryColor = e.NewColor ?? Colors.Transparent;
				HudOptions.SecondaryBrush = e.NewColor != null ? new SolidColorBrush(e.NewColor.Value) : null;
			}

			if (_updatePropertiesByPreset)
			{
				using (_updatePropertiesByPreset.ToggleIfDefault())
					SetPreset(PresetType.Custom);
			}
		}

		/// <summary>
		/// Same steps as the primary handler, but for the true-statement background keys and the
		/// shared true background color and brush.
		/// </summary>
		private void OnTrueBackgroundColorSelectorColorChanged(object sender, ColorChangedEventArgs e)
		{
			if (_updateSettings)
			{
				if (_themingManager.CurrentTheme == VsTheme.Light)
				{
					_tempSettings.TrueColorBackgroundLight = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Blue)
				{
					_tempSettings.TrueColorBackgroundBlue = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Dark)
				{
					_tempSettings.TrueColorBackgroundDark = e.NewColor?.ToString();
				}

				HudOptions.TrueBackgroundColor = e.NewColor ?? Colors.Transparent;
				HudOptions.TrueBackgroundBrush = e.NewColor != null ? new SolidColorBrush(e.NewColor.Value) : null;
			}

			if (_updatePropertiesByPreset)
			{
				using (_updatePropertiesByPreset.ToggleIfDefault())
					SetPreset(PresetType.Custom);
			}
		}

		/// <summary>
		/// Same steps as the primary handler, but for the false-statement background keys and the
		/// shared false background color and brush.
		/// </summary>
		private void OnFalseBackgroundColorSelectorColorChanged(object sender, ColorChangedEventArgs e)
		{
			if (_updateSettings)
			{
				if (_themingManager.CurrentTheme == VsTheme.Light)
				{
					_tempSettings.FalseColorBackgroundLight = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Blue)
				{
					_tempSettings.FalseColorBackgroundBlue = e.NewColor?.ToString();
				}
				else if (_themingManager.CurrentTheme == VsTheme.Dark)
				{
					_tempSettings.FalseColorBackgroundDark = e.NewColor?.ToString();
				}

				HudOptions.FalseBackgroundColor = e.NewColor ?? Colors.Transparent;
				HudOptions.FalseBackgroundBrush = e.NewColor != null ? new SolidColorBrush(e.NewColor.Value) : null;
			}

			if (_updatePropertiesByPreset)
			{
				using (_updatePropertiesByPreset.ToggleIfDefault())
					SetPreset(PresetType.Custom);
			}
		}
	}
}
