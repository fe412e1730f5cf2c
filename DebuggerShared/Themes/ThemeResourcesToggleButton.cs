/*
 * Supplies cached Visual Studio theme resource keys for toggle buttons, covering background,
 * border and foreground colors in normal, checked and mouse-over states, plus an item background.
 * Every key combines this class's Category GUID, one of eight name strings and a
 * ThemeResourceKeyType. Each name gives one BackgroundColor key and one BackgroundBrush key. Each
 * property builds its key on first read, stores it in its private field and returns that same
 * object afterward, with no required call order.
 */
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Composition;
using System.Windows;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesToggleButton
    {
        /// <summary>
        /// This GUID differs from the exception window Category, so these keys sit in a separate
        /// theme category. It is passed to all 16 keys, and changing it moves them together.
        /// </summary>
        public static readonly System.Guid Category = new System.Guid("5f774481-66f2-4763-af67-7a1a5855b5ce");

        /// <summary>
        /// Backing caches, one per property. Each is null until its getter first runs, and only
        /// that getter assigns it.
        /// </summary>
        private static ThemeResourceKey _ToggleButtonBackgroundColorKey;
        private static ThemeResourceKey _ToggleButtonBackgroundBrushKey;
        private static ThemeResourceKey _ToggleButtonBackgroundCheckedColorKey;
        private static ThemeResourceKey _ToggleButtonBackgroundCheckedBrushKey;
        private static ThemeResourceKey _ToggleButtonBackgroundMouseOverColorKey;
        private static ThemeResourceKey _ToggleButtonBackgroundMouseOverBrushKey;
        private static ThemeResourceKey _ToggleButtonBorderColorKey;
        private static ThemeResourceKey _ToggleButtonBorderBrushKey;
        private static ThemeResourceKey _ToggleButtonBorderCheckedColorKey;
        private static ThemeResourceKey _ToggleButtonBorderCheckedBrushKey;
        private static ThemeResourceKey _ToggleButtonForegroundBrushColorKey;
        private static ThemeResourceKey _ToggleButtonForegroundBrushBrushKey;
        private static ThemeResourceKey _ToggleButtonForegroundMouseOverColorKey;
        private static ThemeResourceKey _ToggleButtonForegroundMouseOverBrushKey;
        private static ThemeResourceKey _ToggleButtonItemBackgroundColorKey;
        private static ThemeResourceKey _ToggleButtonItemBackgroundBrushKey;

        /// <summary>
        /// Returns the BackgroundColor key for ToggleButtonBackground.
        /// ToggleButtonBackgroundBrushKey shares the name string, so one theme entry backs both.
        /// </summary>
        public static ThemeResourceKey ToggleButtonBackgroundColorKey
        {
            get
            {
                // The first read takes this branch and creates the key. For example, two reads in
                // a row return the same reference, because the second read finds the field already
                // set.
                if (_ToggleButtonBackgroundColorKey == null)
                {
                    // The name string, not the property name, is what matches the theme entry, so
                    // it must stay equal to that entry's name.
                    _ToggleButtonBackgroundColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonBackgroundColorKey;
            }
        }

        public static ThemeResourceKey ToggleButtonBackgroundBrushKey
        {
            get
            {
                if (_ToggleButtonBackgroundBrushKey == null)
                {
                    _ToggleButtonBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonBackgroundBrushKey;
            }
        }
        /// <summary>
        /// The checked state is a separate name, ToggleButtonBackgroundChecked, so checked and
        /// unchecked backgrounds come from different theme entries.
        /// </summary>
        public static ThemeResourceKey ToggleButtonBackgroundCheckedColorKey
        {
            get
            {
                if (_ToggleButtonBackgroundCheckedColorKey == null)
                {
                    _ToggleButtonBackgroundCheckedColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonBackgroundChecked", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonBackgroundCheckedColorKey;
            }
        }

        public static ThemeResourceKey ToggleButtonBackgroundCheckedBrushKey
        {
            get
            {
                if (_ToggleButtonBackgroundCheckedBrushKey == null)
                {
                    _ToggleButtonBackgroundCheckedBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonBackgroundChecked", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonBackgroundCheckedBrushKey;
            }
        }
        /// <summary>
        /// The mouse-over background is another separate name with its own Color and Brush keys.
        /// </summary>
        public static ThemeResourceKey ToggleButtonBackgroundMouseOverColorKey
        {
            get
            {
                if (_ToggleButtonBackgroundMouseOverColorKey == null)
                {
                    _ToggleButtonBackgroundMouseOverColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonBackgroundMouseOver", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonBackgroundMouseOverColorKey;
            }
        }

        public static ThemeResourceKey ToggleButtonBackgroundMouseOverBrushKey
        {
            get
            {
                if (_ToggleButtonBackgroundMouseOverBrushKey == null)
                {
                    _ToggleButtonBackgroundMouseOverBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonBackgroundMouseOver", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonBackgroundMouseOverBrushKey;
            }
        }
        /// <summary>
        /// Borders use two names, ToggleButtonBorder and ToggleButtonBorderChecked, with no
        /// mouse-over border name among these keys.
        /// </summary>
        public static ThemeResourceKey ToggleButtonBorderColorKey
        {
            get
            {
                if (_ToggleButtonBorderColorKey == null)
                {
                    _ToggleButtonBorderColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonBorder", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonBorderColorKey;
            }
        }

        public static ThemeResourceKey ToggleButtonBorderBrushKey
        {
            get
            {
                if (_ToggleButtonBorderBrushKey == null)
                {
                    _ToggleButtonBorderBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonBorder", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonBorderBrushKey;
            }
        }
        /// <summary>
        /// This is the Color half of the checked border pair. The Brush half follows and uses the
        /// same name string.
        /// </summary>
        public static ThemeResourceKey ToggleButtonBorderCheckedColorKey
        {
            get
            {
                if (_ToggleButtonBorderCheckedColorKey == null)
                {
                    _ToggleButtonBorderCheckedColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonBorderChecked", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonBorderCheckedColorKey;
            }
        }

        public static ThemeResourceKey ToggleButtonBorderCheckedBrushKey
        {
            get
            {
                if (_ToggleButtonBorderCheckedBrushKey == null)
                {
                    _ToggleButtonBorderCheckedBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonBorderChecked", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonBorderCheckedBrushKey;
            }
        }
        /// <summary>
        /// The name ToggleButtonForegroundBrush ends in Brush, so the suffixes give
        /// ToggleButtonForegroundBrushColorKey and ToggleButtonForegroundBrushBrushKey.
        /// </summary>
        public static ThemeResourceKey ToggleButtonForegroundBrushColorKey
        {
            get
            {
                if (_ToggleButtonForegroundBrushColorKey == null)
                {
                    _ToggleButtonForegroundBrushColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonForegroundBrush", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonForegroundBrushColorKey;
            }
        }

        public static ThemeResourceKey ToggleButtonForegroundBrushBrushKey
        {
            get
            {
                if (_ToggleButtonForegroundBrushBrushKey == null)
                {
                    _ToggleButtonForegroundBrushBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonForegroundBrush", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonForegroundBrushBrushKey;
            }
        }
        /// <summary>
        /// The mouse-over foreground name is ToggleButtonForegroundMouseOver, which has no Brush in
        /// the middle, unlike the plain foreground name above.
        /// </summary>
        public static ThemeResourceKey ToggleButtonForegroundMouseOverColorKey
        {
            get
            {
                if (_ToggleButtonForegroundMouseOverColorKey == null)
                {
                    _ToggleButtonForegroundMouseOverColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonForegroundMouseOver", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonForegroundMouseOverColorKey;
            }
        }

        public static ThemeResourceKey ToggleButtonForegroundMouseOverBrushKey
        {
            get
            {
                if (_ToggleButtonForegroundMouseOverBrushKey == null)
                {
                    _ToggleButtonForegroundMouseOverBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonForegroundMouseOver", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonForegroundMouseOverBrushKey;
            }
        }
        /// <summary>
        /// ToggleButtonItemBackground is the eighth and last name, and this property and the next
        /// complete the 16 keys.
        /// </summary>
        public static ThemeResourceKey ToggleButtonItemBackgroundColorKey
        {
            get
            {
                if (_ToggleButtonItemBackgroundColorKey == null)
                {
                    _ToggleButtonItemBackgroundColorKey = new ThemeResourceKey(
                        Category, "ToggleButtonItemBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ToggleButtonItemBackgroundColorKey;
            }
        }

        /// <summary>
        /// This is the Brush half of the item background pair. After its first read, the field is
        /// non-null and is returned unchanged from then on.
        /// </summary>
        public static ThemeResourceKey ToggleButtonItemBackgroundBrushKey
        {
            get
            {
                if (_ToggleButtonItemBackgroundBrushKey == null)
                {
                    _ToggleButtonItemBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ToggleButtonItemBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ToggleButtonItemBackgroundBrushKey;
            }
        }
    }
}
