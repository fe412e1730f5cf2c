/*
 * Supplies theme resource keys for three tab item resource names under a category Guid of its own.
 * Each name gets a BackgroundColor key and a BackgroundBrush key, and each key is built on its
 * first read and then cached in a private static field.
 */
using Microsoft.VisualStudio.Shell;
using System;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesTabControl
    {
        /// <summary>
        /// A category of its own: even if a name here matched a list resource name, the Guid would
        /// keep the two keys distinct.
        /// </summary>
        public static readonly Guid Category = new Guid("3706ec68-8172-49b8-9379-67a2089b3f19");

        /// <summary>
        /// Null until the matching property is first read; afterwards each holds the one instance
        /// that property returns.
        /// </summary>
        private static ThemeResourceKey _TabItemBackgroundBrushColorKey;
        private static ThemeResourceKey _TabItemBackgroundBrushBrushKey;
        private static ThemeResourceKey _TabItemBackgroundHoverBrushColorKey;
        private static ThemeResourceKey _TabItemBackgroundHoverBrushBrushKey;
        private static ThemeResourceKey _TabItemBorderBrushColorKey;
        private static ThemeResourceKey _TabItemBorderBrushBrushKey;
        /// <summary>
        /// First read builds (Category, "TabItemBackgroundBrush", BackgroundColor), caches it and
        /// returns it. Later reads return the cached key.
        /// </summary>
        public static ThemeResourceKey TabItemBackgroundBrushColorKey
        {
            get {
                return _TabItemBackgroundBrushColorKey ?? (_TabItemBackgroundBrushColorKey = new ThemeResourceKey(Category, "TabItemBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey TabItemBackgroundBrushBrushKey
        {
            get {
                return _TabItemBackgroundBrushBrushKey ?? (_TabItemBackgroundBrushBrushKey = new ThemeResourceKey(Category, "TabItemBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// "TabItemBackgroundHoverBrush" is a separate name, so the hover pair never equals the
        /// plain background pair.
        /// </summary>
        public static ThemeResourceKey TabItemBackgroundHoverBrushColorKey
        {
            get {
                return _TabItemBackgroundHoverBrushColorKey ?? (_TabItemBackgroundHoverBrushColorKey = new ThemeResourceKey(Category, "TabItemBackgroundHoverBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey TabItemBackgroundHoverBrushBrushKey
        {
            get {
                return _TabItemBackgroundHoverBrushBrushKey ?? (_TabItemBackgroundHoverBrushBrushKey = new ThemeResourceKey(Category, "TabItemBackgroundHoverBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The border pair keeps the same Color/Brush split, with "TabItemBorderBrush" as its
        /// shared name.
        /// </summary>
        public static ThemeResourceKey TabItemBorderBrushColorKey
        {
            get {
                return _TabItemBorderBrushColorKey ?? (_TabItemBorderBrushColorKey = new ThemeResourceKey(Category, "TabItemBorderBrush", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey TabItemBorderBrushBrushKey
        {
            get {
                return _TabItemBorderBrushBrushKey ?? (_TabItemBorderBrushBrushKey = new ThemeResourceKey(Category, "TabItemBorderBrush", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
