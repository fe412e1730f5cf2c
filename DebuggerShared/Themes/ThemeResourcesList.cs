/*
 * Supplies Visual Studio theme resource keys for grid view column headers, list view items, list
 * items and list boxes, all under the single category Guid declared below. Each of the 23 resource
 * names gets two public static properties. One yields a key of type BackgroundColor and the other
 * a key of type BackgroundBrush. Each key is built on its first read and cached in its own private
 * static field. The properties depend on nothing but Category and their own field, so callers may
 * read them in any order and any number of times.
 */
using Microsoft.VisualStudio.Shell;
using System;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesList
    {
        /// <summary>
        /// Every key in this class passes this Guid as the first constructor argument, so all of
        /// them fall in one category. A key here is formed from category, name string and key type
        /// together, so changing the Guid changes every key this class hands out. As a static
        /// readonly field with an initializer, it is set before any static property below can run,
        /// so no getter ever sees it unset.
        /// </summary>
        public static readonly Guid Category = new Guid("b2ac487a-7823-4e26-9de4-cf3a82ef13d4");

        /// <summary>
        /// Lazy caches, one per public property, in Color/Brush pairs that follow the property
        /// order below (46 fields for 23 names). Each stays null until its property is first read,
        /// then holds the single instance that property returns from then on. Nothing resets them,
        /// so a key lives for as long as the class is loaded.
        /// </summary>
        private static ThemeResourceKey _GridViewColumnHeaderBackgroundColorKey;
        private static ThemeResourceKey _GridViewColumnHeaderBackgroundBrushKey;
        private static ThemeResourceKey _GridViewColumnHeaderPressedBackgroundColorKey;
        private static ThemeResourceKey _GridViewColumnHeaderPressedBackgroundBrushKey;
        private static ThemeResourceKey _ListViewItemBorderColorKey;
        private static ThemeResourceKey _ListViewItemBorderBrushKey;
        private static ThemeResourceKey _ListViewItemBackgroundColorKey;
        private static ThemeResourceKey _ListViewItemBackgroundBrushKey;
        private static ThemeResourceKey _ListViewItemBorderBrushSelectedColorKey;
        private static ThemeResourceKey _ListViewItemBorderBrushSelectedBrushKey;
        private static ThemeResourceKey _ListViewItemForegroundColorKey;
        private static ThemeResourceKey _ListViewItemForegroundBrushKey;
        private static ThemeResourceKey _ListItemBorderBrushMouseOverColorKey;
        private static ThemeResourceKey _ListItemBorderBrushMouseOverBrushKey;
        private static ThemeResourceKey _ListItemBackgroundMouseOverColorKey;
        private static ThemeResourceKey _ListItemBackgroundMouseOverBrushKey;
        private static ThemeResourceKey _ListItemBackgroundSelectedAndMouseOverColorKey;
        private static ThemeResourceKey _ListItemBackgroundSelectedAndMouseOverBrushKey;
        private static ThemeResourceKey _ListItemBorderBrushSelectedColorKey;
        private static ThemeResourceKey _ListItemBorderBrushSelectedBrushKey;
        private static ThemeResourceKey _ListItemBackgroundSelectedColorKey;
        private static ThemeResourceKey _ListItemBackgroundSelectedBrushKey;
        private static ThemeResourceKey _ItemBackgroundSelectedColorKey;
        private static ThemeResourceKey _ItemBackgroundSelectedBrushKey;
        private static ThemeResourceKey _ListItemForegroundColorKey;
        private static ThemeResourceKey _ListItemForegroundBrushKey;
        private static ThemeResourceKey _ListItemForegroundDisabledColorKey;
        private static ThemeResourceKey _ListItemForegroundDisabledBrushKey;
        private static ThemeResourceKey _ListItemForegroundSelectedColorKey;
        private static ThemeResourceKey _ListItemForegroundSelectedBrushKey;
        private static ThemeResourceKey _ListBoxBackgroundColorKey;
        private static ThemeResourceKey _ListBoxBackgroundBrushKey;
        private static ThemeResourceKey _ListViewCellBackgroundBrushColorKey;
        private static ThemeResourceKey _ListViewCellBackgroundBrushBrushKey;
        private static ThemeResourceKey _ListViewColumnHeaderBackgroundColorKey;
        private static ThemeResourceKey _ListViewColumnHeaderBackgroundBrushKey;
        private static ThemeResourceKey _ListViewColumnHeaderBorderBrushColorKey;
        private static ThemeResourceKey _ListViewColumnHeaderBorderBrushBrushKey;
        private static ThemeResourceKey _ListViewGridBackgroundColorKey;
        private static ThemeResourceKey _ListViewGridBackgroundBrushKey;
        private static ThemeResourceKey _ListViewGrippersBrushColorKey;
        private static ThemeResourceKey _ListViewGrippersBrushBrushKey;
        private static ThemeResourceKey _ListViewHeaderBackgroundBrushColorKey;
        private static ThemeResourceKey _ListViewHeaderBackgroundBrushBrushKey;
        private static ThemeResourceKey _ListItemBackgroundSelectedNonActiveColorKey;
        private static ThemeResourceKey _ListItemBackgroundSelectedNonActiveBrushKey;
        /// <summary>
        /// The pattern every getter here follows, traced on first read: the field is null, so ??
        /// evaluates the right side. That side builds the key from (Category,
        /// "GridViewColumnHeaderBackground", BackgroundColor), stores it in the field and yields
        /// the stored value. A second read finds the field non-null and returns that same instance.
        /// If the constructor threw, the assignment would not happen, the field would remain null,
        /// and the next read would try again.
        /// </summary>
        public static ThemeResourceKey GridViewColumnHeaderBackgroundColorKey
        {
            get {
                return _GridViewColumnHeaderBackgroundColorKey ?? (_GridViewColumnHeaderBackgroundColorKey = new ThemeResourceKey(Category, "GridViewColumnHeaderBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        /// <summary>
        /// Shares the name string "GridViewColumnHeaderBackground" with the color key above and
        /// differs only in the third argument, BackgroundBrush. That argument alone keeps the two
        /// keys apart while both point at the same named theme entry.
        /// </summary>
        public static ThemeResourceKey GridViewColumnHeaderBackgroundBrushKey
        {
            get {
                return _GridViewColumnHeaderBackgroundBrushKey ?? (_GridViewColumnHeaderBackgroundBrushKey = new ThemeResourceKey(Category, "GridViewColumnHeaderBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "GridViewColumnHeaderPressedBackground" is a separate name string, so this pair is
        /// distinct from the plain header background pair even though both describe column header
        /// backgrounds.
        /// </summary>
        public static ThemeResourceKey GridViewColumnHeaderPressedBackgroundColorKey
        {
            get {
                return _GridViewColumnHeaderPressedBackgroundColorKey ?? (_GridViewColumnHeaderPressedBackgroundColorKey = new ThemeResourceKey(Category, "GridViewColumnHeaderPressedBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        /// <summary>
        /// The brush half of the pressed pair. Its field is separate from the color key's field, so
        /// reading one property never creates the other key.
        /// </summary>
        public static ThemeResourceKey GridViewColumnHeaderPressedBackgroundBrushKey
        {
            get {
                return _GridViewColumnHeaderPressedBackgroundBrushKey ?? (_GridViewColumnHeaderPressedBackgroundBrushKey = new ThemeResourceKey(Category, "GridViewColumnHeaderPressedBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The property name is the resource name plus "ColorKey" or "BrushKey":
        /// "ListViewItemBorder" becomes ListViewItemBorderColorKey here and
        /// ListViewItemBorderBrushKey below. New entries must keep the name string and key type in
        /// step with that suffix, or a caller gets a different key than the property name suggests.
        /// </summary>
        public static ThemeResourceKey ListViewItemBorderColorKey
        {
            get {
                return _ListViewItemBorderColorKey ?? (_ListViewItemBorderColorKey = new ThemeResourceKey(Category, "ListViewItemBorder", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewItemBorderBrushKey
        {
            get {
                return _ListViewItemBorderBrushKey ?? (_ListViewItemBorderBrushKey = new ThemeResourceKey(Category, "ListViewItemBorder", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The name string "ListViewItemBackground" is what separates this pair from
        /// "ListViewItemBorder". The key types are the same two for every pair.
        /// </summary>
        public static ThemeResourceKey ListViewItemBackgroundColorKey
        {
            get {
                return _ListViewItemBackgroundColorKey ?? (_ListViewItemBackgroundColorKey = new ThemeResourceKey(Category, "ListViewItemBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewItemBackgroundBrushKey
        {
            get {
                return _ListViewItemBackgroundBrushKey ?? (_ListViewItemBackgroundBrushKey = new ThemeResourceKey(Category, "ListViewItemBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "ListViewItemBorderBrushSelected" is a different string from
        /// "ListItemBorderBrushSelected" further down. The two pairs therefore yield unrelated keys
        /// despite their similar property names.
        /// </summary>
        public static ThemeResourceKey ListViewItemBorderBrushSelectedColorKey
        {
            get {
                return _ListViewItemBorderBrushSelectedColorKey ?? (_ListViewItemBorderBrushSelectedColorKey = new ThemeResourceKey(Category, "ListViewItemBorderBrushSelected", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewItemBorderBrushSelectedBrushKey
        {
            get {
                return _ListViewItemBorderBrushSelectedBrushKey ?? (_ListViewItemBorderBrushSelectedBrushKey = new ThemeResourceKey(Category, "ListViewItemBorderBrushSelected", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// Like every color key in this class, this one is typed BackgroundColor. Only the name
        /// string "ListViewItemForeground" separates it from the background keys; the type comes
        /// from the third argument alone.
        /// </summary>
        public static ThemeResourceKey ListViewItemForegroundColorKey
        {
            get {
                return _ListViewItemForegroundColorKey ?? (_ListViewItemForegroundColorKey = new ThemeResourceKey(Category, "ListViewItemForeground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewItemForegroundBrushKey
        {
            get {
                return _ListViewItemForegroundBrushKey ?? (_ListViewItemForegroundBrushKey = new ThemeResourceKey(Category, "ListViewItemForeground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The ListItem* pairs that start here use names without "View".
        /// "ListItemBorderBrushMouseOver" is compared as an exact string, so it never collides with
        /// any ListViewItem* key.
        /// </summary>
        public static ThemeResourceKey ListItemBorderBrushMouseOverColorKey
        {
            get {
                return _ListItemBorderBrushMouseOverColorKey ?? (_ListItemBorderBrushMouseOverColorKey = new ThemeResourceKey(Category, "ListItemBorderBrushMouseOver", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemBorderBrushMouseOverBrushKey
        {
            get {
                return _ListItemBorderBrushMouseOverBrushKey ?? (_ListItemBorderBrushMouseOverBrushKey = new ThemeResourceKey(Category, "ListItemBorderBrushMouseOver", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ListItemBackgroundMouseOverColorKey
        {
            get {
                return _ListItemBackgroundMouseOverColorKey ?? (_ListItemBackgroundMouseOverColorKey = new ThemeResourceKey(Category, "ListItemBackgroundMouseOver", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemBackgroundMouseOverBrushKey
        {
            get {
                return _ListItemBackgroundMouseOverBrushKey ?? (_ListItemBackgroundMouseOverBrushKey = new ThemeResourceKey(Category, "ListItemBackgroundMouseOver", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "ListItemBackgroundSelectedAndMouseOver" is its own name, not a mix of the selected and
        /// mouse-over keys. Reading this property builds only this key and leaves the other two
        /// fields untouched.
        /// </summary>
        public static ThemeResourceKey ListItemBackgroundSelectedAndMouseOverColorKey
        {
            get {
                return _ListItemBackgroundSelectedAndMouseOverColorKey ?? (_ListItemBackgroundSelectedAndMouseOverColorKey = new ThemeResourceKey(Category, "ListItemBackgroundSelectedAndMouseOver", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemBackgroundSelectedAndMouseOverBrushKey
        {
            get {
                return _ListItemBackgroundSelectedAndMouseOverBrushKey ?? (_ListItemBackgroundSelectedAndMouseOverBrushKey = new ThemeResourceKey(Category, "ListItemBackgroundSelectedAndMouseOver", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// Distinct from ListViewItemBorderBrushSelectedColorKey above: the name strings differ by
        /// "View", so these are separate keys with separate caches.
        /// </summary>
        public static ThemeResourceKey ListItemBorderBrushSelectedColorKey
        {
            get {
                return _ListItemBorderBrushSelectedColorKey ?? (_ListItemBorderBrushSelectedColorKey = new ThemeResourceKey(Category, "ListItemBorderBrushSelected", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemBorderBrushSelectedBrushKey
        {
            get {
                return _ListItemBorderBrushSelectedBrushKey ?? (_ListItemBorderBrushSelectedBrushKey = new ThemeResourceKey(Category, "ListItemBorderBrushSelected", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "ListItemBackgroundSelected" differs from "ItemBackgroundSelected" just below by its
        /// "List" prefix, so the two pairs never return equal keys.
        /// </summary>
        public static ThemeResourceKey ListItemBackgroundSelectedColorKey
        {
            get {
                return _ListItemBackgroundSelectedColorKey ?? (_ListItemBackgroundSelectedColorKey = new ThemeResourceKey(Category, "ListItemBackgroundSelected", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemBackgroundSelectedBrushKey
        {
            get {
                return _ListItemBackgroundSelectedBrushKey ?? (_ListItemBackgroundSelectedBrushKey = new ThemeResourceKey(Category, "ListItemBackgroundSelected", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The only pair whose name lacks a "List" prefix. It still uses the same Category and the
        /// same two key types as the rest.
        /// </summary>
        public static ThemeResourceKey ItemBackgroundSelectedColorKey
        {
            get {
                return _ItemBackgroundSelectedColorKey ?? (_ItemBackgroundSelectedColorKey = new ThemeResourceKey(Category, "ItemBackgroundSelected", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ItemBackgroundSelectedBrushKey
        {
            get {
                return _ItemBackgroundSelectedBrushKey ?? (_ItemBackgroundSelectedBrushKey = new ThemeResourceKey(Category, "ItemBackgroundSelected", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ListItemForegroundColorKey
        {
            get {
                return _ListItemForegroundColorKey ?? (_ListItemForegroundColorKey = new ThemeResourceKey(Category, "ListItemForeground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemForegroundBrushKey
        {
            get {
                return _ListItemForegroundBrushKey ?? (_ListItemForegroundBrushKey = new ThemeResourceKey(Category, "ListItemForeground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The disabled foreground pair uses its own name string "ListItemForegroundDisabled". Its
        /// keys exist apart from those of "ListItemForeground" and "ListItemForegroundSelected".
        /// </summary>
        public static ThemeResourceKey ListItemForegroundDisabledColorKey
        {
            get {
                return _ListItemForegroundDisabledColorKey ?? (_ListItemForegroundDisabledColorKey = new ThemeResourceKey(Category, "ListItemForegroundDisabled", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemForegroundDisabledBrushKey
        {
            get {
                return _ListItemForegroundDisabledBrushKey ?? (_ListItemForegroundDisabledBrushKey = new ThemeResourceKey(Category, "ListItemForegroundDisabled", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ListItemForegroundSelectedColorKey
        {
            get {
                return _ListItemForegroundSelectedColorKey ?? (_ListItemForegroundSelectedColorKey = new ThemeResourceKey(Category, "ListItemForegroundSelected", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListItemForegroundSelectedBrushKey
        {
            get {
                return _ListItemForegroundSelectedBrushKey ?? (_ListItemForegroundSelectedBrushKey = new ThemeResourceKey(Category, "ListItemForegroundSelected", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "ListBoxBackground" follows the same lazy pattern. Its first read allocates one key, and
        /// later reads return that cached reference.
        /// </summary>
        public static ThemeResourceKey ListBoxBackgroundColorKey
        {
            get {
                return _ListBoxBackgroundColorKey ?? (_ListBoxBackgroundColorKey = new ThemeResourceKey(Category, "ListBoxBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListBoxBackgroundBrushKey
        {
            get {
                return _ListBoxBackgroundBrushKey ?? (_ListBoxBackgroundBrushKey = new ThemeResourceKey(Category, "ListBoxBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// Here the resource name itself ends in "Brush". Adding the suffix therefore gives
        /// ListViewCellBackgroundBrushColorKey and ListViewCellBackgroundBrushBrushKey, which is
        /// still one name with two key types.
        /// </summary>
        public static ThemeResourceKey ListViewCellBackgroundBrushColorKey
        {
            get {
                return _ListViewCellBackgroundBrushColorKey ?? (_ListViewCellBackgroundBrushColorKey = new ThemeResourceKey(Category, "ListViewCellBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewCellBackgroundBrushBrushKey
        {
            get {
                return _ListViewCellBackgroundBrushBrushKey ?? (_ListViewCellBackgroundBrushBrushKey = new ThemeResourceKey(Category, "ListViewCellBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "ListViewColumnHeaderBackground" and "GridViewColumnHeaderBackground" at the top of the
        /// class are different strings and so different keys, even though both name a header
        /// background.
        /// </summary>
        public static ThemeResourceKey ListViewColumnHeaderBackgroundColorKey
        {
            get {
                return _ListViewColumnHeaderBackgroundColorKey ?? (_ListViewColumnHeaderBackgroundColorKey = new ThemeResourceKey(Category, "ListViewColumnHeaderBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewColumnHeaderBackgroundBrushKey
        {
            get {
                return _ListViewColumnHeaderBackgroundBrushKey ?? (_ListViewColumnHeaderBackgroundBrushKey = new ThemeResourceKey(Category, "ListViewColumnHeaderBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The name string is "ListViewColumnHeaderBorderBrush", the same for both halves of the
        /// pair. Only BackgroundColor versus BackgroundBrush tells them apart.
        /// </summary>
        public static ThemeResourceKey ListViewColumnHeaderBorderBrushColorKey
        {
            get {
                return _ListViewColumnHeaderBorderBrushColorKey ?? (_ListViewColumnHeaderBorderBrushColorKey = new ThemeResourceKey(Category, "ListViewColumnHeaderBorderBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewColumnHeaderBorderBrushBrushKey
        {
            get {
                return _ListViewColumnHeaderBorderBrushBrushKey ?? (_ListViewColumnHeaderBorderBrushBrushKey = new ThemeResourceKey(Category, "ListViewColumnHeaderBorderBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ListViewGridBackgroundColorKey
        {
            get {
                return _ListViewGridBackgroundColorKey ?? (_ListViewGridBackgroundColorKey = new ThemeResourceKey(Category, "ListViewGridBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewGridBackgroundBrushKey
        {
            get {
                return _ListViewGridBackgroundBrushKey ?? (_ListViewGridBackgroundBrushKey = new ThemeResourceKey(Category, "ListViewGridBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "ListViewGrippersBrush" is another name ending in "Brush", which gives the
        /// BrushColorKey/BrushBrushKey property names for this pair.
        /// </summary>
        public static ThemeResourceKey ListViewGrippersBrushColorKey
        {
            get {
                return _ListViewGrippersBrushColorKey ?? (_ListViewGrippersBrushColorKey = new ThemeResourceKey(Category, "ListViewGrippersBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewGrippersBrushBrushKey
        {
            get {
                return _ListViewGrippersBrushBrushKey ?? (_ListViewGrippersBrushBrushKey = new ThemeResourceKey(Category, "ListViewGrippersBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "ListViewHeaderBackgroundBrush" has no "Column" in it, so this pair is separate from the
        /// ListViewColumnHeaderBackground pair above.
        /// </summary>
        public static ThemeResourceKey ListViewHeaderBackgroundBrushColorKey
        {
            get {
                return _ListViewHeaderBackgroundBrushColorKey ?? (_ListViewHeaderBackgroundBrushColorKey = new ThemeResourceKey(Category, "ListViewHeaderBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ListViewHeaderBackgroundBrushBrushKey
        {
            get {
                return _ListViewHeaderBackgroundBrushBrushKey ?? (_ListViewHeaderBackgroundBrushBrushKey = new ThemeResourceKey(Category, "ListViewHeaderBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The last pair, "ListItemBackgroundSelectedNonActive", is separate from
        /// "ListItemBackgroundSelected". It is created and cached on its own like every other pair.
        /// </summary>
        public static ThemeResourceKey ListItemBackgroundSelectedNonActiveColorKey
        {
            get {
                return _ListItemBackgroundSelectedNonActiveColorKey ?? (_ListItemBackgroundSelectedNonActiveColorKey = new ThemeResourceKey(Category, "ListItemBackgroundSelectedNonActive", ThemeResourceKeyType.BackgroundColor));
            }
        }
        /// <summary>
        /// Reading this brush key builds only itself. The color key above stays null until it is
        /// read on its own.
        /// </summary>
        public static ThemeResourceKey ListItemBackgroundSelectedNonActiveBrushKey
        {
            get {
                return _ListItemBackgroundSelectedNonActiveBrushKey ?? (_ListItemBackgroundSelectedNonActiveBrushKey = new ThemeResourceKey(Category, "ListItemBackgroundSelectedNonActive", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
