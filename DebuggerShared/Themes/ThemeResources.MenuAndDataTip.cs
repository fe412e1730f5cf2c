/*
 * Supplies Visual Studio theme resource keys for menu and data tip colors, so that UI code can
 * look up themed colors and brushes through shared static properties. Each of the two classes
 * fixes one category Guid, and every property in it builds a ThemeResourceKey from that Guid, a
 * name string and a key type. Each name string appears in a pair: a BackgroundColor key and a
 * BackgroundBrush key. A key is created on the first read of its property and then kept in a
 * private static field, so later reads return that instance. No setup call is needed before
 * reading any property.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes {
	/// <summary>
	/// Groups twelve menu-related name strings under one category, giving twenty-four keys. The
	/// class holds no instance state, so every member is used through the type name.
	/// </summary>
	public class ThemeResourcesMenu {
		/// <summary>
		/// Every key in this class carries this Guid, so a theme must define these names under this
		/// category for lookups to resolve. The data tip class uses a different Guid, so the two
		/// sets of names stay apart.
		/// </summary>
		public static readonly Guid Category = new Guid("42d9d633-04ba-40aa-8d8a-8332f0d27518");

		/// <summary>
		/// Backing cache for the property below; it stays null until the first read. Every property
		/// in both classes pairs with a field like this one.
		/// </summary>
		private static ThemeResourceKey _GlanceMenuIconColorKey;
		public static ThemeResourceKey GlanceMenuIconColorKey {
			get {
				// The null-coalescing expression builds the key only while the field is null and
				// returns the result of the assignment. On a first read the field is null, so the
				// key is built, stored and returned; on a second read the stored key comes back.
				// No lock is taken, so two threads reading at once may each build a key, and the
				// later store is the one kept.
				return _GlanceMenuIconColorKey ?? (_GlanceMenuIconColorKey = new ThemeResourceKey(Category, "GlanceMenuIcon", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _GlanceMenuIconBrushKey;
		public static ThemeResourceKey GlanceMenuIconBrushKey {
			get {
				// Same name as the color key above but with BackgroundBrush, so callers that need
				// a brush rather than a raw color bind to this one. Both keys share the category
				// and name.
				return _GlanceMenuIconBrushKey ?? (_GlanceMenuIconBrushKey = new ThemeResourceKey(Category, "GlanceMenuIcon", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _SubMenuItemBackgroundHoverColorKey;
		public static ThemeResourceKey SubMenuItemBackgroundHoverColorKey {
			get {
				// The hover variant of the submenu item background is requested by name only.
				// Which control state uses it is left to the code that reads this key.
				return _SubMenuItemBackgroundHoverColorKey ?? (_SubMenuItemBackgroundHoverColorKey = new ThemeResourceKey(Category, "SubMenuItemBackgroundHover", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _SubMenuItemBackgroundHoverBrushKey;
		public static ThemeResourceKey SubMenuItemBackgroundHoverBrushKey {
			get {
				return _SubMenuItemBackgroundHoverBrushKey ?? (_SubMenuItemBackgroundHoverBrushKey = new ThemeResourceKey(Category, "SubMenuItemBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _MenuTextBrushColorKey;
		public static ThemeResourceKey MenuTextBrushColorKey {
			get {
				// The name string itself ends in "Brush", which is why the property name reads
				// "BrushColorKey". It is still requested as BackgroundColor even though it names a
				// text resource, so the theme must provide it in the background slot.
				return _MenuTextBrushColorKey ?? (_MenuTextBrushColorKey = new ThemeResourceKey(Category, "MenuTextBrush", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _MenuTextBrushBrushKey;
		public static ThemeResourceKey MenuTextBrushBrushKey {
			get {
				// Brush form of the text entry. Like every key in this file, it uses a Background
				// key type; no Foreground type appears anywhere.
				return _MenuTextBrushBrushKey ?? (_MenuTextBrushBrushKey = new ThemeResourceKey(Category, "MenuTextBrush", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _MenuBorderShadowColorKey;
		public static ThemeResourceKey MenuBorderShadowColorKey {
			get {
				// Shadow entry for the menu border, requested first as a color. The brush form
				// follows with the same name.
				return _MenuBorderShadowColorKey ?? (_MenuBorderShadowColorKey = new ThemeResourceKey(Category, "MenuBorderShadow", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _MenuBorderShadowBrushKey;
		public static ThemeResourceKey MenuBorderShadowBrushKey {
			get {
				// Brush form of the shadow entry. It shares the category and name with the color
				// key above and differs only in key type.
				return _MenuBorderShadowBrushKey ?? (_MenuBorderShadowBrushKey = new ThemeResourceKey(Category, "MenuBorderShadow", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _MenuBackgroundBrushColorKey;
		public static ThemeResourceKey MenuBackgroundBrushColorKey {
			get {
				// The name "MenuBackgroundBrush" again ends in "Brush", so its pair of properties
				// is named MenuBackgroundBrushColorKey and MenuBackgroundBrushBrushKey.
				return _MenuBackgroundBrushColorKey ?? (_MenuBackgroundBrushColorKey = new ThemeResourceKey(Category, "MenuBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _MenuBackgroundBrushBrushKey;
		public static ThemeResourceKey MenuBackgroundBrushBrushKey {
			get {
				return _MenuBackgroundBrushBrushKey ?? (_MenuBackgroundBrushBrushKey = new ThemeResourceKey(Category, "MenuBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _MenuBorderBrushColorKey;
		public static ThemeResourceKey MenuBorderBrushColorKey {
			get {
				// Border entry for the top-level menu. It is kept apart from the "SubMenuBorder"
				// name further down, so the two borders can be themed separately.
				return _MenuBorderBrushColorKey ?? (_MenuBorderBrushColorKey = new ThemeResourceKey(Category, "MenuBorderBrush", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _MenuBorderBrushBrushKey;
		public static ThemeResourceKey MenuBorderBrushBrushKey {
			get {
				return _MenuBorderBrushBrushKey ?? (_MenuBorderBrushBrushKey = new ThemeResourceKey(Category, "MenuBorderBrush", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _MenuItemBackgroundHoverColorKey;
		public static ThemeResourceKey MenuItemBackgroundHoverColorKey {
			get {
				// Hover background for top-level menu items, separate from the
				// "SubMenuItemBackgroundHover" name earlier in this class.
				return _MenuItemBackgroundHoverColorKey ?? (_MenuItemBackgroundHoverColorKey = new ThemeResourceKey(Category, "MenuItemBackgroundHover", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _MenuItemBackgroundHoverBrushKey;
		public static ThemeResourceKey MenuItemBackgroundHoverBrushKey {
			get {
				return _MenuItemBackgroundHoverBrushKey ?? (_MenuItemBackgroundHoverBrushKey = new ThemeResourceKey(Category, "MenuItemBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _SubMenuItemBackgroundColorKey;
		public static ThemeResourceKey SubMenuItemBackgroundColorKey {
			get {
				// Plain submenu item background. The hover and checked variants use their own
				// names, so changing one does not change the others.
				return _SubMenuItemBackgroundColorKey ?? (_SubMenuItemBackgroundColorKey = new ThemeResourceKey(Category, "SubMenuItemBackground", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _SubMenuItemBackgroundBrushKey;
		public static ThemeResourceKey SubMenuItemBackgroundBrushKey {
			get {
				return _SubMenuItemBackgroundBrushKey ?? (_SubMenuItemBackgroundBrushKey = new ThemeResourceKey(Category, "SubMenuItemBackground", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _SubMenuBackgroundColorKey;
		public static ThemeResourceKey SubMenuBackgroundColorKey {
			get {
				// Background for the submenu as a whole, as opposed to "SubMenuItemBackground",
				// which is looked up under a different name.
				return _SubMenuBackgroundColorKey ?? (_SubMenuBackgroundColorKey = new ThemeResourceKey(Category, "SubMenuBackground", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _SubMenuBackgroundBrushKey;
		public static ThemeResourceKey SubMenuBackgroundBrushKey {
			get {
				return _SubMenuBackgroundBrushKey ?? (_SubMenuBackgroundBrushKey = new ThemeResourceKey(Category, "SubMenuBackground", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _SubMenuBorderColorKey;
		public static ThemeResourceKey SubMenuBorderColorKey {
			get {
				// Border color for the submenu container. The brush key for the same name is
				// defined next.
				return _SubMenuBorderColorKey ?? (_SubMenuBorderColorKey = new ThemeResourceKey(Category, "SubMenuBorder", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _SubMenuBorderBrushKey;
		public static ThemeResourceKey SubMenuBorderBrushKey {
			get {
				return _SubMenuBorderBrushKey ?? (_SubMenuBorderBrushKey = new ThemeResourceKey(Category, "SubMenuBorder", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _SubMenuItemBackgroundCheckedColorKey;
		public static ThemeResourceKey SubMenuItemBackgroundCheckedColorKey {
			get {
				// Checked-state background for submenu items. The brush key below shares the same
				// name.
				return _SubMenuItemBackgroundCheckedColorKey ?? (_SubMenuItemBackgroundCheckedColorKey = new ThemeResourceKey(Category, "SubMenuItemBackgroundChecked", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _SubMenuItemBackgroundCheckedBrushKey;
		public static ThemeResourceKey SubMenuItemBackgroundCheckedBrushKey {
			get {
				return _SubMenuItemBackgroundCheckedBrushKey ?? (_SubMenuItemBackgroundCheckedBrushKey = new ThemeResourceKey(Category, "SubMenuItemBackgroundChecked", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _SubmenuItemBorderColorKey;
		public static ThemeResourceKey SubmenuItemBorderColorKey {
			get {
				// The name passed here is "SubmenuItemBorder" with a lowercase "m", unlike the
				// "SubMenu" prefix used elsewhere. The theme entry must use this exact spelling
				// for the key to match.
				return _SubmenuItemBorderColorKey ?? (_SubmenuItemBorderColorKey = new ThemeResourceKey(Category, "SubmenuItemBorder", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _SubmenuItemBorderBrushKey;
		public static ThemeResourceKey SubmenuItemBorderBrushKey {
			get {
				// Brush form of "SubmenuItemBorder". It is the last menu key; the data tip class
				// that follows uses its own category.
				return _SubmenuItemBorderBrushKey ?? (_SubmenuItemBorderBrushKey = new ThemeResourceKey(Category, "SubmenuItemBorder", ThemeResourceKeyType.BackgroundBrush));
			}
		}
	}
	/// <summary>
	/// Applies the same lazy key pattern to thirteen data tip name strings, giving twenty-six keys.
	/// This class has its own category Guid, separate from the menu class.
	/// </summary>
	public class ThemeResourcesDataTip {
		/// <summary>
		/// Every data tip key carries this Guid instead of the menu category, so a theme must
		/// define these names under this category.
		/// </summary>
		public static readonly Guid Category = new Guid("8e06d33b-5ad5-42e2-8be6-21aa1d619f2a");

		private static ThemeResourceKey _DataTipBackgroundBrushColorKey;
		public static ThemeResourceKey DataTipBackgroundBrushColorKey {
			get {
				// As in the menu class, the name ends in "Brush", so the property is called
				// DataTipBackgroundBrushColorKey. It is still requested as a BackgroundColor key.
				return _DataTipBackgroundBrushColorKey ?? (_DataTipBackgroundBrushColorKey = new ThemeResourceKey(Category, "DataTipBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _DataTipBackgroundBrushBrushKey;
		public static ThemeResourceKey DataTipBackgroundBrushBrushKey {
			get {
				return _DataTipBackgroundBrushBrushKey ?? (_DataTipBackgroundBrushBrushKey = new ThemeResourceKey(Category, "DataTipBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _DataTipBorderBrushColorKey;
		public static ThemeResourceKey DataTipBorderBrushColorKey {
			get {
				// Border entry for the data tip, requested as a color. A Background key type is
				// used here too, even though the entry is for a border.
				return _DataTipBorderBrushColorKey ?? (_DataTipBorderBrushColorKey = new ThemeResourceKey(Category, "DataTipBorderBrush", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _DataTipBorderBrushBrushKey;
		public static ThemeResourceKey DataTipBorderBrushBrushKey {
			get {
				return _DataTipBorderBrushBrushKey ?? (_DataTipBorderBrushBrushKey = new ThemeResourceKey(Category, "DataTipBorderBrush", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _DataTipDragBackgroundColorKey;
		public static ThemeResourceKey DataTipDragBackgroundColorKey {
			get {
				// The first of five names that begin "DataTipDrag", each with a color key and a
				// brush key. They differ only in the name string.
				return _DataTipDragBackgroundColorKey ?? (_DataTipDragBackgroundColorKey = new ThemeResourceKey(Category, "DataTipDragBackground", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _DataTipDragBackgroundBrushKey;
		public static ThemeResourceKey DataTipDragBackgroundBrushKey {
			get {
				return _DataTipDragBackgroundBrushKey ?? (_DataTipDragBackgroundBrushKey = new ThemeResourceKey(Category, "DataTipDragBackground", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _DataTipDragBackgroundHoverColorKey;
		public static ThemeResourceKey DataTipDragBackgroundHoverColorKey {
			get {
				// Hover variant of the drag background. It is looked up by its own name, not
				// derived from "DataTipDragBackground".
				return _DataTipDragBackgroundHoverColorKey ?? (_DataTipDragBackgroundHoverColorKey = new ThemeResourceKey(Category, "DataTipDragBackgroundHover", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _DataTipDragBackgroundHoverBrushKey;
		public static ThemeResourceKey DataTipDragBackgroundHoverBrushKey {
			get {
				return _DataTipDragBackgroundHoverBrushKey ?? (_DataTipDragBackgroundHoverBrushKey = new ThemeResourceKey(Category, "DataTipDragBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _DataTipDragBorderColorKey;
		public static ThemeResourceKey DataTipDragBorderColorKey {
			get {
				// Border for the drag area, separate from the middle border defined further down.
				return _DataTipDragBorderColorKey ?? (_DataTipDragBorderColorKey = new ThemeResourceKey(Category, "DataTipDragBorder", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _DataTipDragBorderBrushKey;
		public static ThemeResourceKey DataTipDragBorderBrushKey {
			get {
				return _DataTipDragBorderBrushKey ?? (_DataTipDragBorderBrushKey = new ThemeResourceKey(Category, "DataTipDragBorder", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _DataTipDragFillColorKey;
		public static ThemeResourceKey DataTipDragFillColorKey {
			get {
				// Fill entry for the drag area, requested as a color. The brush key for the same
				// name follows.
				return _DataTipDragFillColorKey ?? (_DataTipDragFillColorKey = new ThemeResourceKey(Category, "DataTipDragFill", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _DataTipDragFillBrushKey;
		public static ThemeResourceKey DataTipDragFillBrushKey {
			get {
				return _DataTipDragFillBrushKey ?? (_DataTipDragFillBrushKey = new ThemeResourceKey(Category, "DataTipDragFill", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _DataTipDragMiddleBorderColorKey;
		public static ThemeResourceKey DataTipDragMiddleBorderColorKey {
			get {
				// Middle border of the drag area. It is the last of the "DataTipDrag" names.
				return _DataTipDragMiddleBorderColorKey ?? (_DataTipDragMiddleBorderColorKey = new ThemeResourceKey(Category, "DataTipDragMiddleBorder", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _DataTipDragMiddleBorderBrushKey;
		public static ThemeResourceKey DataTipDragMiddleBorderBrushKey {
			get {
				return _DataTipDragMiddleBorderBrushKey ?? (_DataTipDragMiddleBorderBrushKey = new ThemeResourceKey(Category, "DataTipDragMiddleBorder", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _FlowDocumentBorderBrushColorKey;
		public static ThemeResourceKey FlowDocumentBorderBrushColorKey {
			get {
				// The name "FlowDocumentBorderBrush" does not start with "DataTip", but it is
				// still keyed under the data tip category Guid.
				return _FlowDocumentBorderBrushColorKey ?? (_FlowDocumentBorderBrushColorKey = new ThemeResourceKey(Category, "FlowDocumentBorderBrush", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _FlowDocumentBorderBrushBrushKey;
		public static ThemeResourceKey FlowDocumentBorderBrushBrushKey {
			get {
				return _FlowDocumentBorderBrushBrushKey ?? (_FlowDocumentBorderBrushBrushKey = new ThemeResourceKey(Category, "FlowDocumentBorderBrush", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _FluentDataTipBackgroundHoverColorKey;
		public static ThemeResourceKey FluentDataTipBackgroundHoverColorKey {
			get {
				// The first of five names that begin "FluentDataTip". Hover and selected states
				// each get their own name instead of sharing one.
				return _FluentDataTipBackgroundHoverColorKey ?? (_FluentDataTipBackgroundHoverColorKey = new ThemeResourceKey(Category, "FluentDataTipBackgroundHover", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _FluentDataTipBackgroundHoverBrushKey;
		public static ThemeResourceKey FluentDataTipBackgroundHoverBrushKey {
			get {
				return _FluentDataTipBackgroundHoverBrushKey ?? (_FluentDataTipBackgroundHoverBrushKey = new ThemeResourceKey(Category, "FluentDataTipBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _FluentDataTipBackgroundSelectedColorKey;
		public static ThemeResourceKey FluentDataTipBackgroundSelectedColorKey {
			get {
				// Selected-state background, paired with the hover entry above. Each state needs
				// its own theme entry.
				return _FluentDataTipBackgroundSelectedColorKey ?? (_FluentDataTipBackgroundSelectedColorKey = new ThemeResourceKey(Category, "FluentDataTipBackgroundSelected", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _FluentDataTipBackgroundSelectedBrushKey;
		public static ThemeResourceKey FluentDataTipBackgroundSelectedBrushKey {
			get {
				return _FluentDataTipBackgroundSelectedBrushKey ?? (_FluentDataTipBackgroundSelectedBrushKey = new ThemeResourceKey(Category, "FluentDataTipBackgroundSelected", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _FluentDataTipBorderBrushHoverColorKey;
		public static ThemeResourceKey FluentDataTipBorderBrushHoverColorKey {
			get {
				// Hover state of the Fluent border. The name ends in "BrushHover", and the
				// property names keep that wording.
				return _FluentDataTipBorderBrushHoverColorKey ?? (_FluentDataTipBorderBrushHoverColorKey = new ThemeResourceKey(Category, "FluentDataTipBorderBrushHover", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _FluentDataTipBorderBrushHoverBrushKey;
		public static ThemeResourceKey FluentDataTipBorderBrushHoverBrushKey {
			get {
				return _FluentDataTipBorderBrushHoverBrushKey ?? (_FluentDataTipBorderBrushHoverBrushKey = new ThemeResourceKey(Category, "FluentDataTipBorderBrushHover", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _FluentDataTipBorderBrushSelectedColorKey;
		public static ThemeResourceKey FluentDataTipBorderBrushSelectedColorKey {
			get {
				// Selected state of the Fluent border, the counterpart of the hover entry above.
				return _FluentDataTipBorderBrushSelectedColorKey ?? (_FluentDataTipBorderBrushSelectedColorKey = new ThemeResourceKey(Category, "FluentDataTipBorderBrushSelected", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _FluentDataTipBorderBrushSelectedBrushKey;
		public static ThemeResourceKey FluentDataTipBorderBrushSelectedBrushKey {
			get {
				return _FluentDataTipBorderBrushSelectedBrushKey ?? (_FluentDataTipBorderBrushSelectedBrushKey = new ThemeResourceKey(Category, "FluentDataTipBorderBrushSelected", ThemeResourceKeyType.BackgroundBrush));
			}
		}
		private static ThemeResourceKey _FluentDataTipItemBackgroundSelectedColorKey;
		public static ThemeResourceKey FluentDataTipItemBackgroundSelectedColorKey {
			get {
				// Background for a selected item inside the data tip, as distinct from the data
				// tip's own selected background above.
				return _FluentDataTipItemBackgroundSelectedColorKey ?? (_FluentDataTipItemBackgroundSelectedColorKey = new ThemeResourceKey(Category, "FluentDataTipItemBackgroundSelected", ThemeResourceKeyType.BackgroundColor));
			}
		}
		private static ThemeResourceKey _FluentDataTipItemBackgroundSelectedBrushKey;
		public static ThemeResourceKey FluentDataTipItemBackgroundSelectedBrushKey {
			get {
				// Brush form of the last name in the file. It follows the same
				// create-once-then-reuse rule as every other key here.
				return _FluentDataTipItemBackgroundSelectedBrushKey ?? (_FluentDataTipItemBackgroundSelectedBrushKey = new ThemeResourceKey(Category, "FluentDataTipItemBackgroundSelected", ThemeResourceKeyType.BackgroundBrush));
			}
		}
	}
}
