/*
 * Supplies WPF resource keys for the theme colors of an export window: the main background, the
 * tabs with their hover and pressed states, a tab background for each export format, buttons,
 * up-down buttons and the copy-to-clipboard area. Each of the thirteen entry names gets a pair of
 * properties, one typed BackgroundColor and one BackgroundBrush, which differ only in key type.
 * Each property builds its key on its first read, stores it in a private static field and returns
 * that stored instance afterwards, so the properties can be read in any order. The entry-name
 * strings and the Category Guid must keep matching the names under which the theme defines these
 * colors.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesExportWindow
    {
        /// <summary>
        /// Category Guid for the export window, separate from the Guids of the other theme classes.
        /// An entry name here is only resolved within this category.
        /// </summary>
        public static readonly Guid Category = new Guid("7e2b80aa-5623-42eb-bcb6-79935b90e3fd");

        /// <summary>
        /// One backing field per property, null until that property is first read. The fields come
        /// in Color/Brush pairs for the same entry name.
        /// </summary>
        private static ThemeResourceKey _CopyToClipboardBackgroundColorKey;
        private static ThemeResourceKey _CopyToClipboardBackgroundBrushKey;
        private static ThemeResourceKey _ExportTabBackgoundXmlColorKey;
        private static ThemeResourceKey _ExportTabBackgoundXmlBrushKey;
        private static ThemeResourceKey _ExportTabBackgroundCSharpColorKey;
        private static ThemeResourceKey _ExportTabBackgroundCSharpBrushKey;
        private static ThemeResourceKey _ExportTabBackgroundJsonColorKey;
        private static ThemeResourceKey _ExportTabBackgroundJsonBrushKey;
        private static ThemeResourceKey _ExportWindowButtonsBackgroundColorKey;
        private static ThemeResourceKey _ExportWindowButtonsBackgroundBrushKey;
        private static ThemeResourceKey _ExportWindowButtonsBackgroundHoverColorKey;
        private static ThemeResourceKey _ExportWindowButtonsBackgroundHoverBrushKey;
        private static ThemeResourceKey _ExportWindowMainBackgroundColorKey;
        private static ThemeResourceKey _ExportWindowMainBackgroundBrushKey;
        private static ThemeResourceKey _ExportWindowTabsBackgroundColorKey;
        private static ThemeResourceKey _ExportWindowTabsBackgroundBrushKey;
        private static ThemeResourceKey _ExportWindowTabsBackgroundHoverColorKey;
        private static ThemeResourceKey _ExportWindowTabsBackgroundHoverBrushKey;
        private static ThemeResourceKey _ExportWindowTabsBackgroundPressedColorKey;
        private static ThemeResourceKey _ExportWindowTabsBackgroundPressedBrushKey;
        private static ThemeResourceKey _ExportWindowTabsBorderBrushColorKey;
        private static ThemeResourceKey _ExportWindowTabsBorderBrushBrushKey;
        private static ThemeResourceKey _ExportWindowUpDownButtonsBackgroundHoverColorKey;
        private static ThemeResourceKey _ExportWindowUpDownButtonsBackgroundHoverBrushKey;
        private static ThemeResourceKey _ExportWindowUpDownButtonsBorderColorKey;
        private static ThemeResourceKey _ExportWindowUpDownButtonsBorderBrushKey;

        /// <summary>
        /// Every property below follows the same pattern. A null field makes the parenthesized
        /// assignment create, store and return the key. The property name is the entry name plus
        /// ColorKey or BrushKey, and that suffix only selects the ThemeResourceKeyType.
        /// </summary>
        public static ThemeResourceKey CopyToClipboardBackgroundColorKey => _CopyToClipboardBackgroundColorKey ?? (_CopyToClipboardBackgroundColorKey = new ThemeResourceKey(Category, "CopyToClipboardBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey CopyToClipboardBackgroundBrushKey => _CopyToClipboardBackgroundBrushKey ?? (_CopyToClipboardBackgroundBrushKey = new ThemeResourceKey(Category, "CopyToClipboardBackground", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// The entry-name string is used exactly as written, here and in the Brush key below. The
        /// two strings must stay identical to address the same theme entry, and both must match the
        /// name the theme defines.
        /// </summary>
        public static ThemeResourceKey ExportTabBackgoundXmlColorKey => _ExportTabBackgoundXmlColorKey ?? (_ExportTabBackgoundXmlColorKey = new ThemeResourceKey(Category, "ExportTabBackgoundXml", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportTabBackgoundXmlBrushKey => _ExportTabBackgoundXmlBrushKey ?? (_ExportTabBackgoundXmlBrushKey = new ThemeResourceKey(Category, "ExportTabBackgoundXml", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// The CSharp and Json tabs have their own entries, giving one background entry per export
        /// format alongside the Xml one above.
        /// </summary>
        public static ThemeResourceKey ExportTabBackgroundCSharpColorKey => _ExportTabBackgroundCSharpColorKey ?? (_ExportTabBackgroundCSharpColorKey = new ThemeResourceKey(Category, "ExportTabBackgroundCSharp", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportTabBackgroundCSharpBrushKey => _ExportTabBackgroundCSharpBrushKey ?? (_ExportTabBackgroundCSharpBrushKey = new ThemeResourceKey(Category, "ExportTabBackgroundCSharp", ThemeResourceKeyType.BackgroundBrush));
        public static ThemeResourceKey ExportTabBackgroundJsonColorKey => _ExportTabBackgroundJsonColorKey ?? (_ExportTabBackgroundJsonColorKey = new ThemeResourceKey(Category, "ExportTabBackgroundJson", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportTabBackgroundJsonBrushKey => _ExportTabBackgroundJsonBrushKey ?? (_ExportTabBackgroundJsonBrushKey = new ThemeResourceKey(Category, "ExportTabBackgroundJson", ThemeResourceKeyType.BackgroundBrush));
        public static ThemeResourceKey ExportWindowButtonsBackgroundColorKey => _ExportWindowButtonsBackgroundColorKey ?? (_ExportWindowButtonsBackgroundColorKey = new ThemeResourceKey(Category, "ExportWindowButtonsBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowButtonsBackgroundBrushKey => _ExportWindowButtonsBackgroundBrushKey ?? (_ExportWindowButtonsBackgroundBrushKey = new ThemeResourceKey(Category, "ExportWindowButtonsBackground", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// The hover variant is its own entry name with its own key pair. Nothing in these keys
        /// links it to ExportWindowButtonsBackground.
        /// </summary>
        public static ThemeResourceKey ExportWindowButtonsBackgroundHoverColorKey => _ExportWindowButtonsBackgroundHoverColorKey ?? (_ExportWindowButtonsBackgroundHoverColorKey = new ThemeResourceKey(Category, "ExportWindowButtonsBackgroundHover", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowButtonsBackgroundHoverBrushKey => _ExportWindowButtonsBackgroundHoverBrushKey ?? (_ExportWindowButtonsBackgroundHoverBrushKey = new ThemeResourceKey(Category, "ExportWindowButtonsBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
        public static ThemeResourceKey ExportWindowMainBackgroundColorKey => _ExportWindowMainBackgroundColorKey ?? (_ExportWindowMainBackgroundColorKey = new ThemeResourceKey(Category, "ExportWindowMainBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowMainBackgroundBrushKey => _ExportWindowMainBackgroundBrushKey ?? (_ExportWindowMainBackgroundBrushKey = new ThemeResourceKey(Category, "ExportWindowMainBackground", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// Base tab background. Its hover and pressed versions follow as separate entry names.
        /// </summary>
        public static ThemeResourceKey ExportWindowTabsBackgroundColorKey => _ExportWindowTabsBackgroundColorKey ?? (_ExportWindowTabsBackgroundColorKey = new ThemeResourceKey(Category, "ExportWindowTabsBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowTabsBackgroundBrushKey => _ExportWindowTabsBackgroundBrushKey ?? (_ExportWindowTabsBackgroundBrushKey = new ThemeResourceKey(Category, "ExportWindowTabsBackground", ThemeResourceKeyType.BackgroundBrush));
        public static ThemeResourceKey ExportWindowTabsBackgroundHoverColorKey => _ExportWindowTabsBackgroundHoverColorKey ?? (_ExportWindowTabsBackgroundHoverColorKey = new ThemeResourceKey(Category, "ExportWindowTabsBackgroundHover", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowTabsBackgroundHoverBrushKey => _ExportWindowTabsBackgroundHoverBrushKey ?? (_ExportWindowTabsBackgroundHoverBrushKey = new ThemeResourceKey(Category, "ExportWindowTabsBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// The pressed state also has its own entry, so the tabs use three separate background
        /// entries: normal, hover and pressed.
        /// </summary>
        public static ThemeResourceKey ExportWindowTabsBackgroundPressedColorKey => _ExportWindowTabsBackgroundPressedColorKey ?? (_ExportWindowTabsBackgroundPressedColorKey = new ThemeResourceKey(Category, "ExportWindowTabsBackgroundPressed", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowTabsBackgroundPressedBrushKey => _ExportWindowTabsBackgroundPressedBrushKey ?? (_ExportWindowTabsBackgroundPressedBrushKey = new ThemeResourceKey(Category, "ExportWindowTabsBackgroundPressed", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// The entry name itself ends in Brush, so the Brush-typed property reads BrushBrushKey.
        /// The key type still comes only from the third constructor argument.
        /// </summary>
        public static ThemeResourceKey ExportWindowTabsBorderBrushColorKey => _ExportWindowTabsBorderBrushColorKey ?? (_ExportWindowTabsBorderBrushColorKey = new ThemeResourceKey(Category, "ExportWindowTabsBorderBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowTabsBorderBrushBrushKey => _ExportWindowTabsBorderBrushBrushKey ?? (_ExportWindowTabsBorderBrushBrushKey = new ThemeResourceKey(Category, "ExportWindowTabsBorderBrush", ThemeResourceKeyType.BackgroundBrush));
        public static ThemeResourceKey ExportWindowUpDownButtonsBackgroundHoverColorKey => _ExportWindowUpDownButtonsBackgroundHoverColorKey ?? (_ExportWindowUpDownButtonsBackgroundHoverColorKey = new ThemeResourceKey(Category, "ExportWindowUpDownButtonsBackgroundHover", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExportWindowUpDownButtonsBackgroundHoverBrushKey => _ExportWindowUpDownButtonsBackgroundHoverBrushKey ?? (_ExportWindowUpDownButtonsBackgroundHoverBrushKey = new ThemeResourceKey(Category, "ExportWindowUpDownButtonsBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// The border entries here and above are read as BackgroundColor and BackgroundBrush like
        /// every other key, so their values come from each entry's background slot.
        /// </summary>
        public static ThemeResourceKey ExportWindowUpDownButtonsBorderColorKey => _ExportWindowUpDownButtonsBorderColorKey ?? (_ExportWindowUpDownButtonsBorderColorKey = new ThemeResourceKey(Category, "ExportWindowUpDownButtonsBorder", ThemeResourceKeyType.BackgroundColor));
        /// <summary>
        /// Example: the first read builds a key from Category, "ExportWindowUpDownButtonsBorder"
        /// and BackgroundBrush and stores it. A second read finds the field non-null and returns
        /// that same object without building another.
        /// </summary>
        public static ThemeResourceKey ExportWindowUpDownButtonsBorderBrushKey => _ExportWindowUpDownButtonsBorderBrushKey ?? (_ExportWindowUpDownButtonsBorderBrushKey = new ThemeResourceKey(Category, "ExportWindowUpDownButtonsBorder", ThemeResourceKeyType.BackgroundBrush));
    }
}
