/*
 * Supplies the theme keys for check box and option mark colors, each built from one shared
 * category Guid, an entry name and a key type. Each entry name is exposed twice, once as a
 * BackgroundColor key and once as a BackgroundBrush key, giving eleven names and twenty-two
 * properties. Each property reads a private static field and, if it is still null, constructs the
 * key and stores it there, so no key object exists until something asks for it. Callers need no
 * setup or call order; the only shared state is the Category Guid and the cached fields.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesCheckBox
    {
        /// <summary>
        /// Category under which every key in this class is looked up; it must equal the category of
        /// the theme entries with these names. Changing it redirects all twenty-two keys at once,
        /// while changing one name string affects only its Color and Brush pair.
        /// </summary>
        public static readonly Guid Category = new Guid("2d5c8129-992c-4071-a90b-7cfe0679bb41");

        /// <summary>
        /// Cache for the key below; it stays null until the property is first read, and that getter
        /// is the only code in this class that writes it.
        /// </summary>
        private static ThemeResourceKey _CheckboxBackgroundColorKey;

        /// <summary>
        /// Key for the CheckboxBackground entry read as a Color value rather than a brush.
        /// </summary>
        public static ThemeResourceKey CheckboxBackgroundColorKey
        {
            get
            {
                // The ?? operator returns the cached key when the field is set; otherwise the
                // assignment in parentheses builds the key, stores it and yields it as the result.
                // Example: the first read finds null, creates the key from Category,
                // "CheckboxBackground" and BackgroundColor, and returns it; a second read finds
                // the field set and returns that same object. Since new never yields null, the
                // getter never returns null.
                return _CheckboxBackgroundColorKey ??
                        (_CheckboxBackgroundColorKey = new ThemeResourceKey(Category, "CheckboxBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _CheckboxBackgroundBrushKey;

        public static ThemeResourceKey CheckboxBackgroundBrushKey
        {
            get
            {
                // Same category and name as CheckboxBackgroundColorKey; only the key type differs,
                // so the pair reads one theme entry, here as a brush for properties that take a
                // Brush.
                return _CheckboxBackgroundBrushKey ??
                        (_CheckboxBackgroundBrushKey = new ThemeResourceKey(Category, "CheckboxBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _CheckboxBorderBrushColorKey;

        public static ThemeResourceKey CheckboxBorderBrushColorKey
        {
            get
            {
                // The key type, not the name, decides the result kind: although the entry name
                // ends in Brush, this key uses BackgroundColor and resolves to a color, and the
                // next property is its brush counterpart.
                return _CheckboxBorderBrushColorKey ??
                        (_CheckboxBorderBrushColorKey = new ThemeResourceKey(Category, "CheckboxBorderBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _CheckboxBorderBrushBrushKey;

        public static ThemeResourceKey CheckboxBorderBrushBrushKey
        {
            get
            {
                return _CheckboxBorderBrushBrushKey ??
                        (_CheckboxBorderBrushBrushKey = new ThemeResourceKey(Category, "CheckboxBorderBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkDisabledBackgroundColorKey;

        public static ThemeResourceKey OptionMarkDisabledBackgroundColorKey
        {
            get
            {
                // The OptionMark keys come in state groups (Disabled, MouseOver, Pressed, Static)
                // with Background, Border or Glyph parts; each entry name is the property name
                // minus its ColorKey or BrushKey suffix and must match the theme entry exactly.
                return _OptionMarkDisabledBackgroundColorKey ??
                        (_OptionMarkDisabledBackgroundColorKey = new ThemeResourceKey(Category, "OptionMarkDisabledBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkDisabledBackgroundBrushKey;

        public static ThemeResourceKey OptionMarkDisabledBackgroundBrushKey
        {
            get
            {
                return _OptionMarkDisabledBackgroundBrushKey ??
                        (_OptionMarkDisabledBackgroundBrushKey = new ThemeResourceKey(Category, "OptionMarkDisabledBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkDisabledBorderColorKey;

        public static ThemeResourceKey OptionMarkDisabledBorderColorKey
        {
            get
            {
                // Border entries also use the BackgroundColor and BackgroundBrush key types, so
                // the theme must define this border value in the entry's background slot.
                return _OptionMarkDisabledBorderColorKey ??
                        (_OptionMarkDisabledBorderColorKey = new ThemeResourceKey(Category, "OptionMarkDisabledBorder", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkDisabledBorderBrushKey;

        public static ThemeResourceKey OptionMarkDisabledBorderBrushKey
        {
            get
            {
                return _OptionMarkDisabledBorderBrushKey ??
                        (_OptionMarkDisabledBorderBrushKey = new ThemeResourceKey(Category, "OptionMarkDisabledBorder", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkDisabledGlyphColorKey;

        public static ThemeResourceKey OptionMarkDisabledGlyphColorKey
        {
            get
            {
                // Likewise the glyph entry is read through its background slot, the same as the
                // Background and Border keys around it.
                return _OptionMarkDisabledGlyphColorKey ??
                        (_OptionMarkDisabledGlyphColorKey = new ThemeResourceKey(Category, "OptionMarkDisabledGlyph", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkDisabledGlyphBrushKey;

        public static ThemeResourceKey OptionMarkDisabledGlyphBrushKey
        {
            get
            {
                return _OptionMarkDisabledGlyphBrushKey ??
                        (_OptionMarkDisabledGlyphBrushKey = new ThemeResourceKey(Category, "OptionMarkDisabledGlyph", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkMouseOverBackgroundColorKey;

        public static ThemeResourceKey OptionMarkMouseOverBackgroundColorKey
        {
            get
            {
                // MouseOver keys follow the same background, border and glyph layout as the
                // Disabled group, each under its own entry name.
                return _OptionMarkMouseOverBackgroundColorKey ??
                        (_OptionMarkMouseOverBackgroundColorKey = new ThemeResourceKey(Category, "OptionMarkMouseOverBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkMouseOverBackgroundBrushKey;

        public static ThemeResourceKey OptionMarkMouseOverBackgroundBrushKey
        {
            get
            {
                return _OptionMarkMouseOverBackgroundBrushKey ??
                        (_OptionMarkMouseOverBackgroundBrushKey = new ThemeResourceKey(Category, "OptionMarkMouseOverBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkMouseOverBorderColorKey;

        public static ThemeResourceKey OptionMarkMouseOverBorderColorKey
        {
            get
            {
                return _OptionMarkMouseOverBorderColorKey ??
                        (_OptionMarkMouseOverBorderColorKey = new ThemeResourceKey(Category, "OptionMarkMouseOverBorder", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkMouseOverBorderBrushKey;

        public static ThemeResourceKey OptionMarkMouseOverBorderBrushKey
        {
            get
            {
                return _OptionMarkMouseOverBorderBrushKey ??
                        (_OptionMarkMouseOverBorderBrushKey = new ThemeResourceKey(Category, "OptionMarkMouseOverBorder", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkMouseOverGlyphColorKey;

        public static ThemeResourceKey OptionMarkMouseOverGlyphColorKey
        {
            get
            {
                return _OptionMarkMouseOverGlyphColorKey ??
                        (_OptionMarkMouseOverGlyphColorKey = new ThemeResourceKey(Category, "OptionMarkMouseOverGlyph", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkMouseOverGlyphBrushKey;

        public static ThemeResourceKey OptionMarkMouseOverGlyphBrushKey
        {
            get
            {
                return _OptionMarkMouseOverGlyphBrushKey ??
                        (_OptionMarkMouseOverGlyphBrushKey = new ThemeResourceKey(Category, "OptionMarkMouseOverGlyph", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkPressedBackgroundColorKey;

        public static ThemeResourceKey OptionMarkPressedBackgroundColorKey
        {
            get
            {
                // The Pressed group has background and border entries and no glyph entry of its
                // own in this class.
                return _OptionMarkPressedBackgroundColorKey ??
                        (_OptionMarkPressedBackgroundColorKey = new ThemeResourceKey(Category, "OptionMarkPressedBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkPressedBackgroundBrushKey;

        public static ThemeResourceKey OptionMarkPressedBackgroundBrushKey
        {
            get
            {
                return _OptionMarkPressedBackgroundBrushKey ??
                        (_OptionMarkPressedBackgroundBrushKey = new ThemeResourceKey(Category, "OptionMarkPressedBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkPressedBorderColorKey;

        public static ThemeResourceKey OptionMarkPressedBorderColorKey
        {
            get
            {
                return _OptionMarkPressedBorderColorKey ??
                        (_OptionMarkPressedBorderColorKey = new ThemeResourceKey(Category, "OptionMarkPressedBorder", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkPressedBorderBrushKey;

        public static ThemeResourceKey OptionMarkPressedBorderBrushKey
        {
            get
            {
                return _OptionMarkPressedBorderBrushKey ??
                        (_OptionMarkPressedBorderBrushKey = new ThemeResourceKey(Category, "OptionMarkPressedBorder", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _OptionMarkStaticGlyphColorKey;

        public static ThemeResourceKey OptionMarkStaticGlyphColorKey
        {
            get
            {
                // OptionMarkStaticGlyph is the only Static entry here; like every other key it is
                // created on first read and then cached.
                return _OptionMarkStaticGlyphColorKey ??
                        (_OptionMarkStaticGlyphColorKey = new ThemeResourceKey(Category, "OptionMarkStaticGlyph", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _OptionMarkStaticGlyphBrushKey;

        public static ThemeResourceKey OptionMarkStaticGlyphBrushKey
        {
            get
            {
                // Brush counterpart of the key above and the last of the twenty-two properties;
                // nothing in this class clears a cached field once it is set.
                return _OptionMarkStaticGlyphBrushKey ??
                        (_OptionMarkStaticGlyphBrushKey = new ThemeResourceKey(Category, "OptionMarkStaticGlyph", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
