/*
 * Provides theme keys for data grid row selection and column header colors, built the same way as
 * the check box keys: a category Guid, an entry name and a key type. Seven entry names are each
 * exposed as a BackgroundColor key and a BackgroundBrush key, fourteen properties in all. Each
 * getter creates its key on first read and stores it in a private static field, so later reads
 * return the stored instance and the properties can be read in any order.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesDataGrid
    {
        /// <summary>
        /// Category Guid for all fourteen keys; because lookup uses category and name together, the
        /// same name under another class's Guid would be a different entry.
        /// </summary>
        public static readonly Guid Category = new Guid("42982b1b-6168-4c49-90fa-560ffe16974b");

        /// <summary>
        /// Cache for the key below, null until the first read of the property, which is the only
        /// writer.
        /// </summary>
        private static ThemeResourceKey _DataRowInactiveSelectionBackgroundColorKey;

        public static ThemeResourceKey DataRowInactiveSelectionBackgroundColorKey
        {
            get
            {
                // Example of the lazy step: the first read builds the key from this class's
                // Category, "DataRowInactiveSelectionBackground" and BackgroundColor and stores
                // it; every later read that finds the field set returns that object without
                // building another.
                return _DataRowInactiveSelectionBackgroundColorKey ??
                        (_DataRowInactiveSelectionBackgroundColorKey = new ThemeResourceKey(Category, "DataRowInactiveSelectionBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _DataRowInactiveSelectionBackgroundBrushKey;

        public static ThemeResourceKey DataRowInactiveSelectionBackgroundBrushKey
        {
            get
            {
                // Same entry as the Color key above, read as a brush; the two differ only in key
                // type.
                return _DataRowInactiveSelectionBackgroundBrushKey ??
                        (_DataRowInactiveSelectionBackgroundBrushKey = new ThemeResourceKey(Category, "DataRowInactiveSelectionBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _DataRowInactiveSelectionForegroundColorKey;

        public static ThemeResourceKey DataRowInactiveSelectionForegroundColorKey
        {
            get
            {
                // Foreground entries are still read with the BackgroundColor and BackgroundBrush
                // key types, so the foreground value for inactive selected rows has to sit in the
                // background slot of the DataRowInactiveSelectionForeground entry.
                return _DataRowInactiveSelectionForegroundColorKey ??
                        (_DataRowInactiveSelectionForegroundColorKey = new ThemeResourceKey(Category, "DataRowInactiveSelectionForeground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _DataRowInactiveSelectionForegroundBrushKey;

        public static ThemeResourceKey DataRowInactiveSelectionForegroundBrushKey
        {
            get
            {
                return _DataRowInactiveSelectionForegroundBrushKey ??
                        (_DataRowInactiveSelectionForegroundBrushKey = new ThemeResourceKey(Category, "DataRowInactiveSelectionForeground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _DataRowSelectionBackgroundColorKey;

        public static ThemeResourceKey DataRowSelectionBackgroundColorKey
        {
            get
            {
                // DataRowSelection entries are separate from the DataRowInactiveSelection ones, so
                // each state gets its own theme values rather than one being derived from the
                // other.
                return _DataRowSelectionBackgroundColorKey ??
                        (_DataRowSelectionBackgroundColorKey = new ThemeResourceKey(Category, "DataRowSelectionBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _DataRowSelectionBackgroundBrushKey;

        public static ThemeResourceKey DataRowSelectionBackgroundBrushKey
        {
            get
            {
                return _DataRowSelectionBackgroundBrushKey ??
                        (_DataRowSelectionBackgroundBrushKey = new ThemeResourceKey(Category, "DataRowSelectionBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _DataRowSelectionForegroundColorKey;

        public static ThemeResourceKey DataRowSelectionForegroundColorKey
        {
            get
            {
                return _DataRowSelectionForegroundColorKey ??
                        (_DataRowSelectionForegroundColorKey = new ThemeResourceKey(Category, "DataRowSelectionForeground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _DataRowSelectionForegroundBrushKey;

        public static ThemeResourceKey DataRowSelectionForegroundBrushKey
        {
            get
            {
                return _DataRowSelectionForegroundBrushKey ??
                        (_DataRowSelectionForegroundBrushKey = new ThemeResourceKey(Category, "DataRowSelectionForeground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _GridViewHeaderMainBackgroundColorKey;

        public static ThemeResourceKey GridViewHeaderMainBackgroundColorKey
        {
            get
            {
                // GridViewHeaderMain keys cover the header background, its Hover variant and its
                // border, each as a color and brush pair.
                return _GridViewHeaderMainBackgroundColorKey ??
                        (_GridViewHeaderMainBackgroundColorKey = new ThemeResourceKey(Category, "GridViewHeaderMainBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _GridViewHeaderMainBackgroundBrushKey;

        public static ThemeResourceKey GridViewHeaderMainBackgroundBrushKey
        {
            get
            {
                return _GridViewHeaderMainBackgroundBrushKey ??
                        (_GridViewHeaderMainBackgroundBrushKey = new ThemeResourceKey(Category, "GridViewHeaderMainBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _GridViewHeaderMainBackgroundHoverColorKey;

        public static ThemeResourceKey GridViewHeaderMainBackgroundHoverColorKey
        {
            get
            {
                // Hover is part of the entry name, not a separate key type; the theme must hold a
                // distinct GridViewHeaderMainBackgroundHover entry.
                return _GridViewHeaderMainBackgroundHoverColorKey ??
                        (_GridViewHeaderMainBackgroundHoverColorKey = new ThemeResourceKey(Category, "GridViewHeaderMainBackgroundHover", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _GridViewHeaderMainBackgroundHoverBrushKey;

        public static ThemeResourceKey GridViewHeaderMainBackgroundHoverBrushKey
        {
            get
            {
                return _GridViewHeaderMainBackgroundHoverBrushKey ??
                        (_GridViewHeaderMainBackgroundHoverBrushKey = new ThemeResourceKey(Category, "GridViewHeaderMainBackgroundHover", ThemeResourceKeyType.BackgroundBrush));
            }
        }

        private static ThemeResourceKey _GridViewHeaderMainBorderColorKey;

        public static ThemeResourceKey GridViewHeaderMainBorderColorKey
        {
            get
            {
                return _GridViewHeaderMainBorderColorKey ??
                        (_GridViewHeaderMainBorderColorKey = new ThemeResourceKey(Category, "GridViewHeaderMainBorder", ThemeResourceKeyType.BackgroundColor));
            }
        }

        private static ThemeResourceKey _GridViewHeaderMainBorderBrushKey;

        public static ThemeResourceKey GridViewHeaderMainBorderBrushKey
        {
            get
            {
                // Last key in this class; nothing here clears a cached field once it is set.
                return _GridViewHeaderMainBorderBrushKey ??
                        (_GridViewHeaderMainBorderBrushKey = new ThemeResourceKey(Category, "GridViewHeaderMainBorder", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
