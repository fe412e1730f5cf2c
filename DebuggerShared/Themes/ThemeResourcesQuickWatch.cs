using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    /// <summary>
    /// This class collects all of the theme resources
    /// </summary>
    public class ThemeResourcesQuickWatch
    {
        /// <summary>
        /// The category of all the theme resources
        /// </summary>
        public static readonly Guid Category = new Guid(0x70003f50, 0xab1e, 0x4358, 0x92, 0x2c, 0x9f, 0xd9, 0x06, 0x2c, 0x3f, 0x8a);

        // The actual keys will be initialized on the first access of the preperties to avoid loading all VS Package DLLs on package initialization
        private static ThemeResourceKey _DeviderMainColorKey;
        private static ThemeResourceKey _DeviderMainBrushKey;
        private static ThemeResourceKey _QuickWatchButtonBackgroundColorKey;
        private static ThemeResourceKey _QuickWatchButtonBackgroundBrushKey;
        private static ThemeResourceKey _QuickWatchOuterBorderBackgroundBrushColorKey;
        private static ThemeResourceKey _QuickWatchOuterBorderBackgroundBrushBrushKey;
        private static ThemeResourceKey _QuickWatchOuterBorderBrushColorKey;
        private static ThemeResourceKey _QuickWatchOuterBorderBrushBrushKey;
        private static ThemeResourceKey _QuickWatchTreeListBackgroundColorKey;
        private static ThemeResourceKey _QuickWatchTreeListBackgroundBrushKey;

        /// <summary>
        /// Gets a Theme Resource key that references the "DeviderMain" resource.
        /// </summary>
        public static ThemeResourceKey DeviderMainColorKey
        {
            get { return _DeviderMainColorKey ?? (_DeviderMainColorKey = new ThemeResourceKey(Category, "DeviderMain", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "DeviderMain" resource.
        /// </summary>
        public static ThemeResourceKey DeviderMainBrushKey
        {
            get { return _DeviderMainBrushKey ?? (_DeviderMainBrushKey = new ThemeResourceKey(Category, "DeviderMain", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchButtonBackground" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchButtonBackgroundColorKey
        {
            get { return _QuickWatchButtonBackgroundColorKey ?? (_QuickWatchButtonBackgroundColorKey = new ThemeResourceKey(Category, "QuickWatchButtonBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchButtonBackground" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchButtonBackgroundBrushKey
        {
            get { return _QuickWatchButtonBackgroundBrushKey ?? (_QuickWatchButtonBackgroundBrushKey = new ThemeResourceKey(Category, "QuickWatchButtonBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchOuterBorderBackgroundBrush" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchOuterBorderBackgroundBrushColorKey
        {
            get { return _QuickWatchOuterBorderBackgroundBrushColorKey ?? (_QuickWatchOuterBorderBackgroundBrushColorKey = new ThemeResourceKey(Category, "QuickWatchOuterBorderBackgroundBrush", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchOuterBorderBackgroundBrush" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchOuterBorderBackgroundBrushBrushKey
        {
            get { return _QuickWatchOuterBorderBackgroundBrushBrushKey ?? (_QuickWatchOuterBorderBackgroundBrushBrushKey = new ThemeResourceKey(Category, "QuickWatchOuterBorderBackgroundBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchOuterBorderBrush" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchOuterBorderBrushColorKey
        {
            get { return _QuickWatchOuterBorderBrushColorKey ?? (_QuickWatchOuterBorderBrushColorKey = new ThemeResourceKey(Category, "QuickWatchOuterBorderBrush", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchOuterBorderBrush" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchOuterBorderBrushBrushKey
        {
            get { return _QuickWatchOuterBorderBrushBrushKey ?? (_QuickWatchOuterBorderBrushBrushKey = new ThemeResourceKey(Category, "QuickWatchOuterBorderBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchTreeListBackground" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchTreeListBackgroundColorKey
        {
            get { return _QuickWatchTreeListBackgroundColorKey ?? (_QuickWatchTreeListBackgroundColorKey = new ThemeResourceKey(Category, "QuickWatchTreeListBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "QuickWatchTreeListBackground" resource.
        /// </summary>
        public static ThemeResourceKey QuickWatchTreeListBackgroundBrushKey
        {
            get { return _QuickWatchTreeListBackgroundBrushKey ?? (_QuickWatchTreeListBackgroundBrushKey = new ThemeResourceKey(Category, "QuickWatchTreeListBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
    }
}
