/*
 * Provides theme keys for the side effect border and the simplify view borders, built from a
 * category Guid, an entry name and a key type like the other theme key classes. Five entry names
 * are each exposed as a BackgroundColor key and a BackgroundBrush key. Every getter builds its key
 * on first read and caches it in a private static field, and no call order is needed.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesSimplifyView
    {
        /// <summary>
        /// Category Guid shared by all ten keys here; it must match the category of the theme
        /// entries, and changing it moves every key in this class at once.
        /// </summary>
        public static readonly Guid Category = new Guid("a80b3ca0-97b9-43f1-9125-776563bd451c");

        /// <summary>
        /// Cache for the key below; null until the property is first read, and that getter is its
        /// only writer.
        /// </summary>
        private static ThemeResourceKey _SideEffectBorderBackgroundColorKey;

        public static ThemeResourceKey SideEffectBorderBackgroundColorKey
        {
            get
            {
                // If the field is null the assignment builds the key from Category,
                // "SideEffectBorderBackground" and BackgroundColor, stores it and returns it;
                // otherwise the stored key is returned.
                return _SideEffectBorderBackgroundColorKey ??
                        (_SideEffectBorderBackgroundColorKey = new ThemeResourceKey(Category, "SideEffectBorderBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _SideEffectBorderBackgroundBrushKey;

        public static ThemeResourceKey SideEffectBorderBackgroundBrushKey
        {
            get
            {
                return _SideEffectBorderBackgroundBrushKey ??
                        (_SideEffectBorderBackgroundBrushKey = new ThemeResourceKey(Category, "SideEffectBorderBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _SideEffectBorderHoverBackgroundColorKey;

        public static ThemeResourceKey SideEffectBorderHoverBackgroundColorKey
        {
            get
            {
                // The hover state is its own entry, SideEffectBorderHoverBackground, rather than a
                // variant of the entry above, so the theme has to define both.
                return _SideEffectBorderHoverBackgroundColorKey ??
                        (_SideEffectBorderHoverBackgroundColorKey = new ThemeResourceKey(Category, "SideEffectBorderHoverBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _SideEffectBorderHoverBackgroundBrushKey;

        public static ThemeResourceKey SideEffectBorderHoverBackgroundBrushKey
        {
            get
            {
                return _SideEffectBorderHoverBackgroundBrushKey ??
                        (_SideEffectBorderHoverBackgroundBrushKey = new ThemeResourceKey(Category, "SideEffectBorderHoverBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _SimplifyRightBottomBorderColorKey;

        public static ThemeResourceKey SimplifyRightBottomBorderColorKey
        {
            get
            {
                // SimplifyRightBottomBorder and SimplifyTopLeftBorder are separate entries, so the
                // right and bottom edges can be themed apart from the top and left ones.
                return _SimplifyRightBottomBorderColorKey ??
                        (_SimplifyRightBottomBorderColorKey = new ThemeResourceKey(Category, "SimplifyRightBottomBorder", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _SimplifyRightBottomBorderBrushKey;

        public static ThemeResourceKey SimplifyRightBottomBorderBrushKey
        {
            get
            {
                return _SimplifyRightBottomBorderBrushKey ??
                        (_SimplifyRightBottomBorderBrushKey = new ThemeResourceKey(Category, "SimplifyRightBottomBorder", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _SimplifyRightBottomBorderHoverColorKey;

        public static ThemeResourceKey SimplifyRightBottomBorderHoverColorKey
        {
            get
            {
                return _SimplifyRightBottomBorderHoverColorKey ??
                        (_SimplifyRightBottomBorderHoverColorKey = new ThemeResourceKey(Category, "SimplifyRightBottomBorderHover", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _SimplifyRightBottomBorderHoverBrushKey;

        public static ThemeResourceKey SimplifyRightBottomBorderHoverBrushKey
        {
            get
            {
                return _SimplifyRightBottomBorderHoverBrushKey ??
                        (_SimplifyRightBottomBorderHoverBrushKey = new ThemeResourceKey(Category, "SimplifyRightBottomBorderHover", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _SimplifyTopLeftBorderColorKey;

        public static ThemeResourceKey SimplifyTopLeftBorderColorKey
        {
            get
            {
                return _SimplifyTopLeftBorderColorKey ??
                        (_SimplifyTopLeftBorderColorKey = new ThemeResourceKey(Category, "SimplifyTopLeftBorder", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _SimplifyTopLeftBorderBrushKey;

        public static ThemeResourceKey SimplifyTopLeftBorderBrushKey
        {
            get
            {
                // Brush counterpart of SimplifyTopLeftBorderColorKey and the last key here; it
                // reads the same entry through the BackgroundBrush key type.
                return _SimplifyTopLeftBorderBrushKey ??
                        (_SimplifyTopLeftBorderBrushKey = new ThemeResourceKey(Category, "SimplifyTopLeftBorder", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
