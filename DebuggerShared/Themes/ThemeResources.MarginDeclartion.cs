/*
 * Supplies WPF resource keys for three theme entries named for margin declaration tags: class,
 * additional class and method. Each entry name gets a BackgroundColor key and a BackgroundBrush
 * key. Each key is built on first read and cached in a private static field.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesMarginDeclartion
    {
        /// <summary>
        /// Category Guid for these margin entries. Every key below pairs it with an entry name, so
        /// changing it moves all six keys to a different category.
        /// </summary>
        public static readonly Guid Category = new Guid("20f54947-8567-4d88-a911-56ce1f8c49d4");

        /// <summary>
        /// ClassAdditional and Class are distinct entry names, so each has its own pair of fields
        /// and resolves to its own theme value.
        /// </summary>
        private static ThemeResourceKey _MarginDeclarationTagClassAdditionalBrushColorKey;
        private static ThemeResourceKey _MarginDeclarationTagClassAdditionalBrushBrushKey;
        private static ThemeResourceKey _MarginDeclarationTagClassBrushColorKey;
        private static ThemeResourceKey _MarginDeclarationTagClassBrushBrushKey;
        private static ThemeResourceKey _MarginDeclarationTagMethodBrushColorKey;
        private static ThemeResourceKey _MarginDeclarationTagMethodBrushBrushKey;

        /// <summary>
        /// The Color and Brush keys for one entry differ only in ThemeResourceKeyType. Both point
        /// at the same entry's background.
        /// </summary>
        public static ThemeResourceKey MarginDeclarationTagClassAdditionalBrushColorKey => _MarginDeclarationTagClassAdditionalBrushColorKey ?? (_MarginDeclarationTagClassAdditionalBrushColorKey = new ThemeResourceKey(Category, "MarginDeclarationTagClassAdditionalBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey MarginDeclarationTagClassAdditionalBrushBrushKey => _MarginDeclarationTagClassAdditionalBrushBrushKey ?? (_MarginDeclarationTagClassAdditionalBrushBrushKey = new ThemeResourceKey(Category, "MarginDeclarationTagClassAdditionalBrush", ThemeResourceKeyType.BackgroundBrush));
        public static ThemeResourceKey MarginDeclarationTagClassBrushColorKey => _MarginDeclarationTagClassBrushColorKey ?? (_MarginDeclarationTagClassBrushColorKey = new ThemeResourceKey(Category, "MarginDeclarationTagClassBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey MarginDeclarationTagClassBrushBrushKey => _MarginDeclarationTagClassBrushBrushKey ?? (_MarginDeclarationTagClassBrushBrushKey = new ThemeResourceKey(Category, "MarginDeclarationTagClassBrush", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// Example: the first read of MarginDeclarationTagMethodBrushColorKey finds the field null,
        /// creates a key from Category, "MarginDeclarationTagMethodBrush" and BackgroundColor, and
        /// stores it. Every later read returns that stored key.
        /// </summary>
        public static ThemeResourceKey MarginDeclarationTagMethodBrushColorKey => _MarginDeclarationTagMethodBrushColorKey ?? (_MarginDeclarationTagMethodBrushColorKey = new ThemeResourceKey(Category, "MarginDeclarationTagMethodBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey MarginDeclarationTagMethodBrushBrushKey => _MarginDeclarationTagMethodBrushBrushKey ?? (_MarginDeclarationTagMethodBrushBrushKey = new ThemeResourceKey(Category, "MarginDeclarationTagMethodBrush", ThemeResourceKeyType.BackgroundBrush));
    }
}
