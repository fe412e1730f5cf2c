/*
 * Supplies static lookup keys for the themed colors and brushes of a search box and of hyperlinks,
 * for use with the Visual Studio theming resources. Each resource name is exposed as a pair of
 * keys built from the class's category Guid, the name string and a key type: BackgroundColor for
 * the color key and BackgroundBrush for the brush key. Every key is created the first time its
 * property is read and kept in a private static field, so later reads return that same object. The
 * two classes share no state, and no call order is required; each class has its own category Guid,
 * which keeps a name in one class apart from the same name in the other.
 */
using System;
using System.Windows;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.PlatformUI;

namespace DebuggerShared.Themes {
#region SearchBox
	/// <summary>
	/// Groups the search box resource keys under one category, with a Color and a Brush key for
	/// each named resource.
	/// </summary>
	public class ThemeResourcesSearchBox {

		/// <summary>
		/// Category Guid that every key in this class is built with; a key resolves against theme
		/// entries filed under this category, so changing the value points every search box key at
		/// a different category.
		/// </summary>
		public static readonly Guid Category = new Guid("20ec220e-3a4b-45d7-8b79-cb21ff18987c");

		#region Resources <CloseButtonBackground>
		/// <summary>
		/// Cache for the color key; it stays null until the property below is first read.
		/// </summary>
		private static ThemeResourceKey _CloseButtonBackgroundColorKey;
		/// <summary>
		/// The getter uses the pattern every property here follows: when the field is null, the
		/// assignment inside the parentheses stores a new key and also yields it as the result of
		/// ??; on any later read the field is non-null and is returned unchanged.
		/// </summary>
		public static ThemeResourceKey CloseButtonBackgroundColorKey {
			get {
				// The string is the resource name the theme data is searched for, so it must match
				// the theme entry exactly; renaming the property does not change it.
				return (_CloseButtonBackgroundColorKey ?? (_CloseButtonBackgroundColorKey = new ThemeResourceKey(Category, "CloseButtonBackground", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		/// <summary>
		/// Cache for the brush counterpart of CloseButtonBackground, created lazily in the same way
		/// as the color key above.
		/// </summary>
		private static ThemeResourceKey _CloseButtonBackgroundBrushKey;
		/// <summary>
		/// Differs from CloseButtonBackgroundColorKey only in its key type, BackgroundBrush instead
		/// of BackgroundColor; name and category are the same, so both keys refer to one theme
		/// entry, read once as a color and once as a brush.
		/// </summary>
		public static ThemeResourceKey CloseButtonBackgroundBrushKey {
			get {
				return (_CloseButtonBackgroundBrushKey ?? (_CloseButtonBackgroundBrushKey = new ThemeResourceKey(Category, "CloseButtonBackground", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <FilterButtonBackground>
		/// <summary>
		/// FilterButtonBackground keys, one color and one brush, built the same lazy way as the
		/// keys above.
		/// </summary>
		private static ThemeResourceKey _FilterButtonBackgroundColorKey;
		public static ThemeResourceKey FilterButtonBackgroundColorKey {
			get {
				return (_FilterButtonBackgroundColorKey ?? (_FilterButtonBackgroundColorKey = new ThemeResourceKey(Category, "FilterButtonBackground", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _FilterButtonBackgroundBrushKey;
		public static ThemeResourceKey FilterButtonBackgroundBrushKey {
			get {
				return (_FilterButtonBackgroundBrushKey ?? (_FilterButtonBackgroundBrushKey = new ThemeResourceKey(Category, "FilterButtonBackground", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <FilterButtonBackgroundHover>
		/// <summary>
		/// Hover variant of the filter button background; it is a separate name, so the theme needs
		/// its own entry for it.
		/// </summary>
		private static ThemeResourceKey _FilterButtonBackgroundHoverColorKey;
		public static ThemeResourceKey FilterButtonBackgroundHoverColorKey {
			get {
				return (_FilterButtonBackgroundHoverColorKey ?? (_FilterButtonBackgroundHoverColorKey = new ThemeResourceKey(Category, "FilterButtonBackgroundHover", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _FilterButtonBackgroundHoverBrushKey;
		public static ThemeResourceKey FilterButtonBackgroundHoverBrushKey {
			get {
				return (_FilterButtonBackgroundHoverBrushKey ?? (_FilterButtonBackgroundHoverBrushKey = new ThemeResourceKey(Category, "FilterButtonBackgroundHover", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <FilterButtonBorder>
		/// <summary>
		/// FilterButtonBorder is looked up with the BackgroundColor and BackgroundBrush key types,
		/// like every other entry in this class.
		/// </summary>
		private static ThemeResourceKey _FilterButtonBorderColorKey;
		public static ThemeResourceKey FilterButtonBorderColorKey {
			get {
				return (_FilterButtonBorderColorKey ?? (_FilterButtonBorderColorKey = new ThemeResourceKey(Category, "FilterButtonBorder", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _FilterButtonBorderBrushKey;
		public static ThemeResourceKey FilterButtonBorderBrushKey {
			get {
				return (_FilterButtonBorderBrushKey ?? (_FilterButtonBorderBrushKey = new ThemeResourceKey(Category, "FilterButtonBorder", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <FilterButtonBorderHover>
		/// <summary>
		/// Hover variant of the filter button border, again a separate name with its own pair of
		/// keys.
		/// </summary>
		private static ThemeResourceKey _FilterButtonBorderHoverColorKey;
		public static ThemeResourceKey FilterButtonBorderHoverColorKey {
			get {
				return (_FilterButtonBorderHoverColorKey ?? (_FilterButtonBorderHoverColorKey = new ThemeResourceKey(Category, "FilterButtonBorderHover", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _FilterButtonBorderHoverBrushKey;
		public static ThemeResourceKey FilterButtonBorderHoverBrushKey {
			get {
				return (_FilterButtonBorderHoverBrushKey ?? (_FilterButtonBorderHoverBrushKey = new ThemeResourceKey(Category, "FilterButtonBorderHover", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <FilterIconMain>
		/// <summary>
		/// FilterIconMain keys use the same category and key types as the button entries; only the
		/// name string differs.
		/// </summary>
		private static ThemeResourceKey _FilterIconMainColorKey;
		public static ThemeResourceKey FilterIconMainColorKey {
			get {
				return (_FilterIconMainColorKey ?? (_FilterIconMainColorKey = new ThemeResourceKey(Category, "FilterIconMain", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _FilterIconMainBrushKey;
		public static ThemeResourceKey FilterIconMainBrushKey {
			get {
				return (_FilterIconMainBrushKey ?? (_FilterIconMainBrushKey = new ThemeResourceKey(Category, "FilterIconMain", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <NavBackground>
		/// <summary>
		/// NavBackground keys, the non-hover half of a pair whose hover half follows.
		/// </summary>
		private static ThemeResourceKey _NavBackgroundColorKey;
		public static ThemeResourceKey NavBackgroundColorKey {
			get {
				return (_NavBackgroundColorKey ?? (_NavBackgroundColorKey = new ThemeResourceKey(Category, "NavBackground", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _NavBackgroundBrushKey;
		public static ThemeResourceKey NavBackgroundBrushKey {
			get {
				return (_NavBackgroundBrushKey ?? (_NavBackgroundBrushKey = new ThemeResourceKey(Category, "NavBackground", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <NavBackgroundHover>
		/// <summary>
		/// NavBackgroundHover keys; reading this property does not create or touch the
		/// NavBackground keys, since every field is filled on its own.
		/// </summary>
		private static ThemeResourceKey _NavBackgroundHoverColorKey;
		public static ThemeResourceKey NavBackgroundHoverColorKey {
			get {
				return (_NavBackgroundHoverColorKey ?? (_NavBackgroundHoverColorKey = new ThemeResourceKey(Category, "NavBackgroundHover", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _NavBackgroundHoverBrushKey;
		public static ThemeResourceKey NavBackgroundHoverBrushKey {
			get {
				return (_NavBackgroundHoverBrushKey ?? (_NavBackgroundHoverBrushKey = new ThemeResourceKey(Category, "NavBackgroundHover", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SearchArrowIcon>
		/// <summary>
		/// SearchArrowIcon keys, paired with the hover variant below.
		/// </summary>
		private static ThemeResourceKey _SearchArrowIconColorKey;
		public static ThemeResourceKey SearchArrowIconColorKey {
			get {
				return (_SearchArrowIconColorKey ?? (_SearchArrowIconColorKey = new ThemeResourceKey(Category, "SearchArrowIcon", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SearchArrowIconBrushKey;
		public static ThemeResourceKey SearchArrowIconBrushKey {
			get {
				return (_SearchArrowIconBrushKey ?? (_SearchArrowIconBrushKey = new ThemeResourceKey(Category, "SearchArrowIcon", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SearchArrowIconHover>
		/// <summary>
		/// SearchArrowIconHover keys; the name string adds the Hover suffix to SearchArrowIcon.
		/// </summary>
		private static ThemeResourceKey _SearchArrowIconHoverColorKey;
		public static ThemeResourceKey SearchArrowIconHoverColorKey {
			get {
				return (_SearchArrowIconHoverColorKey ?? (_SearchArrowIconHoverColorKey = new ThemeResourceKey(Category, "SearchArrowIconHover", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SearchArrowIconHoverBrushKey;
		public static ThemeResourceKey SearchArrowIconHoverBrushKey {
			get {
				return (_SearchArrowIconHoverBrushKey ?? (_SearchArrowIconHoverBrushKey = new ThemeResourceKey(Category, "SearchArrowIconHover", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SearchBoxBorder>
		/// <summary>
		/// SearchBoxBorder keys, built with the same category and key types as the rest of this
		/// class.
		/// </summary>
		private static ThemeResourceKey _SearchBoxBorderColorKey;
		public static ThemeResourceKey SearchBoxBorderColorKey {
			get {
				return (_SearchBoxBorderColorKey ?? (_SearchBoxBorderColorKey = new ThemeResourceKey(Category, "SearchBoxBorder", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SearchBoxBorderBrushKey;
		public static ThemeResourceKey SearchBoxBorderBrushKey {
			get {
				return (_SearchBoxBorderBrushKey ?? (_SearchBoxBorderBrushKey = new ThemeResourceKey(Category, "SearchBoxBorder", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SearchBoxLabel>
		/// <summary>
		/// SearchBoxLabel keys; as with every entry here, the brush key shares its name with the
		/// color key.
		/// </summary>
		private static ThemeResourceKey _SearchBoxLabelColorKey;
		public static ThemeResourceKey SearchBoxLabelColorKey {
			get {
				return (_SearchBoxLabelColorKey ?? (_SearchBoxLabelColorKey = new ThemeResourceKey(Category, "SearchBoxLabel", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SearchBoxLabelBrushKey;
		public static ThemeResourceKey SearchBoxLabelBrushKey {
			get {
				return (_SearchBoxLabelBrushKey ?? (_SearchBoxLabelBrushKey = new ThemeResourceKey(Category, "SearchBoxLabel", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SearchButtonBackgroundHover>
		/// <summary>
		/// Only a hover name is defined for the search button background in this class, so there
		/// are no matching non-hover SearchButtonBackground keys to read.
		/// </summary>
		private static ThemeResourceKey _SearchButtonBackgroundHoverColorKey;
		public static ThemeResourceKey SearchButtonBackgroundHoverColorKey {
			get {
				return (_SearchButtonBackgroundHoverColorKey ?? (_SearchButtonBackgroundHoverColorKey = new ThemeResourceKey(Category, "SearchButtonBackgroundHover", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SearchButtonBackgroundHoverBrushKey;
		public static ThemeResourceKey SearchButtonBackgroundHoverBrushKey {
			get {
				return (_SearchButtonBackgroundHoverBrushKey ?? (_SearchButtonBackgroundHoverBrushKey = new ThemeResourceKey(Category, "SearchButtonBackgroundHover", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SearchButtonBorder>
		/// <summary>
		/// SearchButtonBorder keys, one color and one brush.
		/// </summary>
		private static ThemeResourceKey _SearchButtonBorderColorKey;
		public static ThemeResourceKey SearchButtonBorderColorKey {
			get {
				return (_SearchButtonBorderColorKey ?? (_SearchButtonBorderColorKey = new ThemeResourceKey(Category, "SearchButtonBorder", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SearchButtonBorderBrushKey;
		public static ThemeResourceKey SearchButtonBorderBrushKey {
			get {
				return (_SearchButtonBorderBrushKey ?? (_SearchButtonBorderBrushKey = new ThemeResourceKey(Category, "SearchButtonBorder", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SearchTextBoxBackground>
		/// <summary>
		/// SearchTextBoxBackground keys, created lazily like the others.
		/// </summary>
		private static ThemeResourceKey _SearchTextBoxBackgroundColorKey;
		public static ThemeResourceKey SearchTextBoxBackgroundColorKey {
			get {
				return (_SearchTextBoxBackgroundColorKey ?? (_SearchTextBoxBackgroundColorKey = new ThemeResourceKey(Category, "SearchTextBoxBackground", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SearchTextBoxBackgroundBrushKey;
		public static ThemeResourceKey SearchTextBoxBackgroundBrushKey {
			get {
				return (_SearchTextBoxBackgroundBrushKey ?? (_SearchTextBoxBackgroundBrushKey = new ThemeResourceKey(Category, "SearchTextBoxBackground", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SerchIconMain>
		/// <summary>
		/// The name string "SerchIconMain" is spelled the same as the property, and the lookup only
		/// finds a theme entry with exactly this spelling.
		/// </summary>
		private static ThemeResourceKey _SerchIconMainColorKey;
		public static ThemeResourceKey SerchIconMainColorKey {
			get {
				return (_SerchIconMainColorKey ?? (_SerchIconMainColorKey = new ThemeResourceKey(Category, "SerchIconMain", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SerchIconMainBrushKey;
		public static ThemeResourceKey SerchIconMainBrushKey {
			get {
				return (_SerchIconMainBrushKey ?? (_SerchIconMainBrushKey = new ThemeResourceKey(Category, "SerchIconMain", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <SerchIconMainHover>
		/// <summary>
		/// Hover variant keyed as "SerchIconMainHover", using the same spelling as the name above.
		/// </summary>
		private static ThemeResourceKey _SerchIconMainHoverColorKey;
		public static ThemeResourceKey SerchIconMainHoverColorKey {
			get {
				return (_SerchIconMainHoverColorKey ?? (_SerchIconMainHoverColorKey = new ThemeResourceKey(Category, "SerchIconMainHover", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _SerchIconMainHoverBrushKey;
		public static ThemeResourceKey SerchIconMainHoverBrushKey {
			get {
				return (_SerchIconMainHoverBrushKey ?? (_SerchIconMainHoverBrushKey = new ThemeResourceKey(Category, "SerchIconMainHover", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <StepDeeperIcon>
		/// <summary>
		/// StepDeeperIcon keys, used in the same color and brush pair as every other entry.
		/// </summary>
		private static ThemeResourceKey _StepDeeperIconColorKey;
		public static ThemeResourceKey StepDeeperIconColorKey {
			get {
				return (_StepDeeperIconColorKey ?? (_StepDeeperIconColorKey = new ThemeResourceKey(Category, "StepDeeperIcon", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		private static ThemeResourceKey _StepDeeperIconBrushKey;
		public static ThemeResourceKey StepDeeperIconBrushKey {
			get {
				return (_StepDeeperIconBrushKey ?? (_StepDeeperIconBrushKey = new ThemeResourceKey(Category, "StepDeeperIcon", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <StepDeeperPressedIcon>
		/// <summary>
		/// StepDeeperPressedIcon is a name of its own and not a suffix added to StepDeeperIcon, so
		/// its keys resolve to a different theme entry.
		/// </summary>
		private static ThemeResourceKey _StepDeeperPressedIconColorKey;
		public static ThemeResourceKey StepDeeperPressedIconColorKey {
			get {
				return (_StepDeeperPressedIconColorKey ?? (_StepDeeperPressedIconColorKey = new ThemeResourceKey(Category, "StepDeeperPressedIcon", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		/// <summary>
		/// Last brush key of the search box category; adding a resource here means adding both a
		/// color and a brush property that share one name string.
		/// </summary>
		private static ThemeResourceKey _StepDeeperPressedIconBrushKey;
		public static ThemeResourceKey StepDeeperPressedIconBrushKey {
			get {
				return (_StepDeeperPressedIconBrushKey ?? (_StepDeeperPressedIconBrushKey = new ThemeResourceKey(Category, "StepDeeperPressedIcon", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources
	}
#endregion SearchBox

#region Hyperlink
	/// <summary>
	/// Keys for hyperlink text colors and brushes under a second category, built with the same lazy
	/// pattern as the search box keys.
	/// </summary>
	public class ThemeResourcesHyperlink {

		/// <summary>
		/// Category Guid for the hyperlink keys; it differs from the search box category, so these
		/// keys are looked up apart from those above.
		/// </summary>
		public static readonly Guid Category = new Guid("95685cc8-bd44-4434-8328-f4028bca79fc");

		#region Resources <HyperlinkForground>
		/// <summary>
		/// Cache for the hyperlink color key, null until its property is first read.
		/// </summary>
		private static ThemeResourceKey _HyperlinkForgroundColorKey;
		public static ThemeResourceKey HyperlinkForgroundColorKey {
			get {
				// The foreground color is requested with the BackgroundColor key type, the same
				// key type used for every color key in this file, and the name string is
				// "HyperlinkForground" exactly as written.
				return (_HyperlinkForgroundColorKey ?? (_HyperlinkForgroundColorKey = new ThemeResourceKey(Category, "HyperlinkForground", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		/// <summary>
		/// Brush counterpart of the hyperlink color key, sharing the same name and category.
		/// </summary>
		private static ThemeResourceKey _HyperlinkForgroundBrushKey;
		public static ThemeResourceKey HyperlinkForgroundBrushKey {
			get {
				return (_HyperlinkForgroundBrushKey ?? (_HyperlinkForgroundBrushKey = new ThemeResourceKey(Category, "HyperlinkForground", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources

		#region Resources <HyperlinkForgroundHover>
		/// <summary>
		/// Hover keys for hyperlinks, filed under their own name, so a theme has to define the
		/// hover entry separately.
		/// </summary>
		private static ThemeResourceKey _HyperlinkForgroundHoverColorKey;
		public static ThemeResourceKey HyperlinkForgroundHoverColorKey {
			get {
				return (_HyperlinkForgroundHoverColorKey ?? (_HyperlinkForgroundHoverColorKey = new ThemeResourceKey(Category, "HyperlinkForgroundHover", ThemeResourceKeyType.BackgroundColor)));
			}
		}
		/// <summary>
		/// Brush key for the hover state; like every property here, it returns the cached key after
		/// the first read.
		/// </summary>
		private static ThemeResourceKey _HyperlinkForgroundHoverBrushKey;
		public static ThemeResourceKey HyperlinkForgroundHoverBrushKey {
			get {
				return (_HyperlinkForgroundHoverBrushKey ?? (_HyperlinkForgroundHoverBrushKey = new ThemeResourceKey(Category, "HyperlinkForgroundHover", ThemeResourceKeyType.BackgroundBrush)));
			}
		}
		#endregion Resources
	}
#endregion Hyperlink
}
