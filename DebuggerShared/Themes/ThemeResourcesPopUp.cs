/*
 * Supplies six Visual Studio theme resource keys under one category Guid, as Color and Brush pairs
 * for three resource names. Each static property creates its key on first read, stores it in its
 * private static field, and returns that cached object on later reads.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesPopUp
    {
        /// <summary>
        /// This Guid differs from the Category of the other two theme classes, so an equal name
        /// string here would still form a distinct key.
        /// </summary>
        public static readonly Guid Category = new Guid("1f0b7efa-6337-452e-b84c-84e8342fa5e7");
        static ThemeResourceKey _GridViewPopUpBackgroundColorKey;
        static ThemeResourceKey _GridViewPopUpBackgroundBrushKey;
        static ThemeResourceKey _PopUpMainBackgroundColorKey;
        static ThemeResourceKey _PopUpMainBackgroundBrushKey;
        static ThemeResourceKey _PopUpMainShadowColorKey;
        static ThemeResourceKey _PopUpMainShadowBrushKey;

        public static ThemeResourceKey GridViewPopUpBackgroundColorKey
        {
            get
            {
                // On the first read the field is null, so the key (Category,
                // "GridViewPopUpBackground", BackgroundColor) is built and kept; later reads skip
                // construction.
                return _GridViewPopUpBackgroundColorKey
                    ?? (_GridViewPopUpBackgroundColorKey = new ThemeResourceKey(ThemeResourcesPopUp.Category, "GridViewPopUpBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey GridViewPopUpBackgroundBrushKey
        {
            get
            {
                return _GridViewPopUpBackgroundBrushKey
                    ?? (_GridViewPopUpBackgroundBrushKey = new ThemeResourceKey(ThemeResourcesPopUp.Category, "GridViewPopUpBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey PopUpMainBackgroundColorKey
        {
            get
            {
                return _PopUpMainBackgroundColorKey
                    ?? (_PopUpMainBackgroundColorKey = new ThemeResourceKey(ThemeResourcesPopUp.Category, "PopUpMainBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey PopUpMainBackgroundBrushKey
        {
            get
            {
                return _PopUpMainBackgroundBrushKey
                    ?? (_PopUpMainBackgroundBrushKey = new ThemeResourceKey(ThemeResourcesPopUp.Category, "PopUpMainBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey PopUpMainShadowColorKey
        {
            get
            {
                return _PopUpMainShadowColorKey
                    ?? (_PopUpMainShadowColorKey = new ThemeResourceKey(ThemeResourcesPopUp.Category, "PopUpMainShadow", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey PopUpMainShadowBrushKey
        {
            get
            {
                // This key shares the name "PopUpMainShadow" with the color key above and differs
                // from it only in the BackgroundBrush type.
                return _PopUpMainShadowBrushKey
                    ?? (_PopUpMainShadowBrushKey = new ThemeResourceKey(ThemeResourcesPopUp.Category, "PopUpMainShadow", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
