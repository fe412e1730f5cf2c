/*
 * Defines eighteen Visual Studio theme resource keys under a single category Guid: nine resource
 * names, each with a BackgroundColor key and a BackgroundBrush key. Unlike the other two theme
 * classes, it is declared static, so it cannot be instantiated and holds only the Category, the
 * cache fields and the properties. Each property builds its key from Category, its name and its
 * type on first access, caches it in a private static field, and returns the cached object on
 * every later access. No setup call is needed before reading any property.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public static class ThemeResourcesScrollBar
    {
        /// <summary>
        /// Every property reads this as the key's category. The static initializer runs before the
        /// first read of this field, so a key is never built with the default Guid.
        /// </summary>
        public static readonly Guid Category = new Guid("7f5c7ffd-b457-4c24-a121-77bc689832e0");
        /// <summary>
        /// Field names are the resource name plus Color or Brush. Resource names that already end
        /// in Brush therefore produce doubled forms such as ArrowBrushBrush, while the string
        /// passed to the key carries no such suffix.
        /// </summary>
        static ThemeResourceKey _ScrollBarArrowBrushColorKey;
        static ThemeResourceKey _ScrollBarArrowBrushBrushKey;
        static ThemeResourceKey _ScrollBarBackgroundBrushColorKey;
        static ThemeResourceKey _ScrollBarBackgroundBrushBrushKey;
        static ThemeResourceKey _ScrollBarDisabledGlyphColorKey;
        static ThemeResourceKey _ScrollBarDisabledGlyphBrushKey;
        static ThemeResourceKey _ScrollBarMouseOverGlyphColorKey;
        static ThemeResourceKey _ScrollBarMouseOverGlyphBrushKey;
        static ThemeResourceKey _ScrollBarPressedGlyphColorKey;
        static ThemeResourceKey _ScrollBarPressedGlyphBrushKey;
        static ThemeResourceKey _ScrollBarThumbBrushColorKey;
        static ThemeResourceKey _ScrollBarThumbBrushBrushKey;
        /// <summary>
        /// ScrollBarThumbBrushDark is a resource name of its own, not another key type of
        /// ScrollBarThumbBrush. Both names have separate Color and Brush pairs and separate caches.
        /// </summary>
        static ThemeResourceKey _ScrollBarThumbBrushDarkColorKey;
        static ThemeResourceKey _ScrollBarThumbBrushDarkBrushKey;
        static ThemeResourceKey _ScrollBarThumbOverBrushColorKey;
        static ThemeResourceKey _ScrollBarThumbOverBrushBrushKey;
        static ThemeResourceKey _ScrollBarThumbPressBrushColorKey;
        static ThemeResourceKey _ScrollBarThumbPressBrushBrushKey;

        /// <summary>
        /// Worked trace: on the first read, _ScrollBarArrowBrushColorKey is null, so a key of
        /// (Category, "ScrollBarArrowBrush", BackgroundColor) is created, stored and returned. A
        /// second read finds the field set and returns that same instance.
        /// </summary>
        public static ThemeResourceKey ScrollBarArrowBrushColorKey
        {
            get
            {
                return _ScrollBarArrowBrushColorKey
                    ?? (_ScrollBarArrowBrushColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarArrowBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        /// <summary>
        /// The name string is "ScrollBarArrowBrush", without the extra Brush the property name
        /// carries. Only the BackgroundBrush type separates this key from the Color one above.
        /// </summary>
        public static ThemeResourceKey ScrollBarArrowBrushBrushKey
        {
            get
            {
                return _ScrollBarArrowBrushBrushKey
                    ?? (_ScrollBarArrowBrushBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarArrowBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ScrollBarBackgroundBrushColorKey
        {
            get
            {
                return _ScrollBarBackgroundBrushColorKey
                    ?? (_ScrollBarBackgroundBrushColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarBackgroundBrushBrushKey
        {
            get
            {
                return _ScrollBarBackgroundBrushBrushKey
                    ?? (_ScrollBarBackgroundBrushBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The three glyph names for the disabled, mouse-over and pressed states are independent
        /// resources. Each has its own pair of keys, so setting one state's colours leaves the
        /// others untouched.
        /// </summary>
        public static ThemeResourceKey ScrollBarDisabledGlyphColorKey
        {
            get
            {
                return _ScrollBarDisabledGlyphColorKey
                    ?? (_ScrollBarDisabledGlyphColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarDisabledGlyph", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarDisabledGlyphBrushKey
        {
            get
            {
                return _ScrollBarDisabledGlyphBrushKey
                    ?? (_ScrollBarDisabledGlyphBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarDisabledGlyph", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ScrollBarMouseOverGlyphColorKey
        {
            get
            {
                return _ScrollBarMouseOverGlyphColorKey
                    ?? (_ScrollBarMouseOverGlyphColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarMouseOverGlyph", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarMouseOverGlyphBrushKey
        {
            get
            {
                return _ScrollBarMouseOverGlyphBrushKey
                    ?? (_ScrollBarMouseOverGlyphBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarMouseOverGlyph", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ScrollBarPressedGlyphColorKey
        {
            get
            {
                return _ScrollBarPressedGlyphColorKey
                    ?? (_ScrollBarPressedGlyphColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarPressedGlyph", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarPressedGlyphBrushKey
        {
            get
            {
                return _ScrollBarPressedGlyphBrushKey
                    ?? (_ScrollBarPressedGlyphBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarPressedGlyph", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The thumb has four names: ThumbBrush, ThumbBrushDark, ThumbOverBrush and
        /// ThumbPressBrush. Each is looked up by its own exact string, and none falls back to
        /// another here.
        /// </summary>
        public static ThemeResourceKey ScrollBarThumbBrushColorKey
        {
            get
            {
                return _ScrollBarThumbBrushColorKey
                    ?? (_ScrollBarThumbBrushColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarThumbBrushBrushKey
        {
            get
            {
                return _ScrollBarThumbBrushBrushKey
                    ?? (_ScrollBarThumbBrushBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ScrollBarThumbBrushDarkColorKey
        {
            get
            {
                return _ScrollBarThumbBrushDarkColorKey
                    ?? (_ScrollBarThumbBrushDarkColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbBrushDark", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarThumbBrushDarkBrushKey
        {
            get
            {
                return _ScrollBarThumbBrushDarkBrushKey
                    ?? (_ScrollBarThumbBrushDarkBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbBrushDark", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ScrollBarThumbOverBrushColorKey
        {
            get
            {
                return _ScrollBarThumbOverBrushColorKey
                    ?? (_ScrollBarThumbOverBrushColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbOverBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarThumbOverBrushBrushKey
        {
            get
            {
                return _ScrollBarThumbOverBrushBrushKey
                    ?? (_ScrollBarThumbOverBrushBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbOverBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey ScrollBarThumbPressBrushColorKey
        {
            get
            {
                return _ScrollBarThumbPressBrushColorKey
                    ?? (_ScrollBarThumbPressBrushColorKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbPressBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey ScrollBarThumbPressBrushBrushKey
        {
            get
            {
                // Neither side of the ?? touches any other field, so reading any property builds
                // at most one key and leaves the other seventeen caches as they were.
                return _ScrollBarThumbPressBrushBrushKey
                    ?? (_ScrollBarThumbPressBrushBrushKey = new ThemeResourceKey(ThemeResourcesScrollBar.Category, "ScrollBarThumbPressBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
