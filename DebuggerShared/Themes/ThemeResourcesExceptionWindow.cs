/*
 * Supplies cached Visual Studio theme resource keys for the exception window's borders, tabs,
 * buttons, grid splitter and list view items, plus a GoTo_ExceptionHUDIcon entry. Every key
 * combines the shared Category GUID, a name string and a ThemeResourceKeyType. Each of the 18 name
 * strings is used by exactly two keys: one of type BackgroundColor and one of type
 * BackgroundBrush. Each static property checks its private backing field, builds the key on its
 * first read and returns that same object on every later read. No call order is needed, since any
 * property can be read first and nothing but these cached keys is kept.
 */
using Microsoft.VisualStudio.Shell;
using System.ComponentModel.Composition;
using System.Windows;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesExceptionWindow
    {
        /// <summary>
        /// Category is the first constructor argument of every key below, so all 36 keys belong to
        /// this one theme category. Changing this GUID moves every key at once, and the theme must
        /// define these names under this category for them to be looked up.
        /// </summary>
        public static readonly System.Guid Category = new System.Guid("e857b64c-cf53-402e-a3f7-26f7a9f2574a");

        /// <summary>
        /// Backing caches, one per public property. Each stays null until its own getter runs, and
        /// only that getter assigns it, so after the first read the field keeps the same key object
        /// for the life of the type.
        /// </summary>
        private static ThemeResourceKey _ExceptionButtonBorderColorKey;
        private static ThemeResourceKey _ExceptionButtonBorderBrushKey;
        private static ThemeResourceKey _ExceptionTabBorderBrushColorKey;
        private static ThemeResourceKey _ExceptionTabBorderBrushBrushKey;
        private static ThemeResourceKey _ExceptionTabItemBackgroundColorKey;
        private static ThemeResourceKey _ExceptionTabItemBackgroundBrushKey;
        private static ThemeResourceKey _ExceptionTabItemBackgroundHoverColorKey;
        private static ThemeResourceKey _ExceptionTabItemBackgroundHoverBrushKey;
        private static ThemeResourceKey _ExceptionTabItemForegroundColorKey;
        private static ThemeResourceKey _ExceptionTabItemForegroundBrushKey;
        private static ThemeResourceKey _ExceptionTabSelectedColorKey;
        private static ThemeResourceKey _ExceptionTabSelectedBrushKey;
        private static ThemeResourceKey _ExceptionTabSelectedHoverColorKey;
        private static ThemeResourceKey _ExceptionTabSelectedHoverBrushKey;
        private static ThemeResourceKey _ExceptionTabUnSelectedColorKey;
        private static ThemeResourceKey _ExceptionTabUnSelectedBrushKey;
        private static ThemeResourceKey _ExceptionWindowBorderBrushColorKey;
        private static ThemeResourceKey _ExceptionWindowBorderBrushBrushKey;
        private static ThemeResourceKey _ExceptionWindowButtonBackgroundColorKey;
        private static ThemeResourceKey _ExceptionWindowButtonBackgroundBrushKey;
        private static ThemeResourceKey _ExceptionWindowButtonBackgroundHoverColorKey;
        private static ThemeResourceKey _ExceptionWindowButtonBackgroundHoverBrushKey;
        private static ThemeResourceKey _ExceptionWindowCloseButtonBackgroundColorKey;
        private static ThemeResourceKey _ExceptionWindowCloseButtonBackgroundBrushKey;
        private static ThemeResourceKey _ExceptionWindowGridSpliterBackgroundColorKey;
        private static ThemeResourceKey _ExceptionWindowGridSpliterBackgroundBrushKey;
        private static ThemeResourceKey _ExceptionWindowListViewItemBackgroundColorKey;
        private static ThemeResourceKey _ExceptionWindowListViewItemBackgroundBrushKey;
        private static ThemeResourceKey _ExceptionWindowListViewItemBorderColorKey;
        private static ThemeResourceKey _ExceptionWindowListViewItemBorderBrushKey;
        private static ThemeResourceKey _ExceptionWindowSelectedButtonBackgroundColorKey;
        private static ThemeResourceKey _ExceptionWindowSelectedButtonBackgroundBrushKey;
        private static ThemeResourceKey _ExceptionWindowSelectedButtonBackgroundHoverColorKey;
        private static ThemeResourceKey _ExceptionWindowSelectedButtonBackgroundHoverBrushKey;
        /// <summary>
        /// The GoTo_ExceptionHUDIcon pair keeps the underscore in its key name string, so the theme
        /// entry must be named GoTo_ExceptionHUDIcon exactly as written here for these keys to
        /// match it.
        /// </summary>
        private static ThemeResourceKey _GoTo_ExceptionHUDIconColorKey;
        private static ThemeResourceKey _GoTo_ExceptionHUDIconBrushKey;

        /// <summary>
        /// Returns the BackgroundColor key for the name ExceptionButtonBorder.
        /// ExceptionButtonBorderBrushKey uses the same name with BackgroundBrush, so one theme
        /// entry name supplies both a Color and a Brush resource.
        /// </summary>
        public static ThemeResourceKey ExceptionButtonBorderColorKey
        {
            get
            {
                // The field is null only before the first read. For example, the first read
                // creates the key and stores it, and a second read finds the field set and skips
                // this branch, so both reads return the same reference.
                if (_ExceptionButtonBorderColorKey == null)
                {
                    // Arguments are category, name and key type. The name string is what ties this
                    // key to a theme entry, so it must stay identical to that entry's name.
                    _ExceptionButtonBorderColorKey = new ThemeResourceKey(
                        Category, "ExceptionButtonBorder", ThemeResourceKeyType.BackgroundColor);
                }
                // Once the branch above has run, the field is non-null, so this getter never
                // returns null to callers.
                return _ExceptionButtonBorderColorKey;
            }
        }

        /// <summary>
        /// This key differs from ExceptionButtonBorderColorKey only in key type. Both name strings
        /// must change together, because renaming just one would split the pair across two theme
        /// entries.
        /// </summary>
        public static ThemeResourceKey ExceptionButtonBorderBrushKey
        {
            get
            {
                if (_ExceptionButtonBorderBrushKey == null)
                {
                    _ExceptionButtonBorderBrushKey = new ThemeResourceKey(
                        Category, "ExceptionButtonBorder", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionButtonBorderBrushKey;
            }
        }
        /// <summary>
        /// The name itself ends in Brush, so the Color and Brush suffixes are added after it, which
        /// gives ExceptionTabBorderBrushColorKey and ExceptionTabBorderBrushBrushKey.
        /// </summary>
        public static ThemeResourceKey ExceptionTabBorderBrushColorKey
        {
            get
            {
                if (_ExceptionTabBorderBrushColorKey == null)
                {
                    _ExceptionTabBorderBrushColorKey = new ThemeResourceKey(
                        Category, "ExceptionTabBorderBrush", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionTabBorderBrushColorKey;
            }
        }

        /// <summary>
        /// This uses the same ExceptionTabBorderBrush name as the key above, with BackgroundBrush
        /// as its type, and it builds its key at most once.
        /// </summary>
        public static ThemeResourceKey ExceptionTabBorderBrushBrushKey
        {
            get
            {
                if (_ExceptionTabBorderBrushBrushKey == null)
                {
                    _ExceptionTabBorderBrushBrushKey = new ThemeResourceKey(
                        Category, "ExceptionTabBorderBrush", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionTabBorderBrushBrushKey;
            }
        }
        /// <summary>
        /// This is the Color half of the ExceptionTabItemBackground pair. The Brush half follows
        /// directly and shares this name string.
        /// </summary>
        public static ThemeResourceKey ExceptionTabItemBackgroundColorKey
        {
            get
            {
                if (_ExceptionTabItemBackgroundColorKey == null)
                {
                    _ExceptionTabItemBackgroundColorKey = new ThemeResourceKey(
                        Category, "ExceptionTabItemBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionTabItemBackgroundColorKey;
            }
        }

        public static ThemeResourceKey ExceptionTabItemBackgroundBrushKey
        {
            get
            {
                if (_ExceptionTabItemBackgroundBrushKey == null)
                {
                    _ExceptionTabItemBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ExceptionTabItemBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionTabItemBackgroundBrushKey;
            }
        }
        /// <summary>
        /// The Hover variant is its own name string, ExceptionTabItemBackgroundHover, not a key
        /// type of ExceptionTabItemBackground. It therefore has its own pair of keys and its own
        /// two cache fields.
        /// </summary>
        public static ThemeResourceKey ExceptionTabItemBackgroundHoverColorKey
        {
            get
            {
                if (_ExceptionTabItemBackgroundHoverColorKey == null)
                {
                    _ExceptionTabItemBackgroundHoverColorKey = new ThemeResourceKey(
                        Category, "ExceptionTabItemBackgroundHover", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionTabItemBackgroundHoverColorKey;
            }
        }

        /// <summary>
        /// This pairs with ExceptionTabItemBackgroundHoverColorKey and uses the same name string
        /// with BackgroundBrush as the type.
        /// </summary>
        public static ThemeResourceKey ExceptionTabItemBackgroundHoverBrushKey
        {
            get
            {
                if (_ExceptionTabItemBackgroundHoverBrushKey == null)
                {
                    _ExceptionTabItemBackgroundHoverBrushKey = new ThemeResourceKey(
                        Category, "ExceptionTabItemBackgroundHover", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionTabItemBackgroundHoverBrushKey;
            }
        }
        /// <summary>
        /// The key name is ExceptionTabItemForeground, and the key type comes from the constructor
        /// argument, not from the name. Here it is BackgroundColor, as with every Color key in this
        /// class.
        /// </summary>
        public static ThemeResourceKey ExceptionTabItemForegroundColorKey
        {
            get
            {
                if (_ExceptionTabItemForegroundColorKey == null)
                {
                    _ExceptionTabItemForegroundColorKey = new ThemeResourceKey(
                        Category, "ExceptionTabItemForeground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionTabItemForegroundColorKey;
            }
        }

        /// <summary>
        /// This uses the same name string as ExceptionTabItemForegroundColorKey with the
        /// BackgroundBrush type.
        /// </summary>
        public static ThemeResourceKey ExceptionTabItemForegroundBrushKey
        {
            get
            {
                if (_ExceptionTabItemForegroundBrushKey == null)
                {
                    _ExceptionTabItemForegroundBrushKey = new ThemeResourceKey(
                        Category, "ExceptionTabItemForeground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionTabItemForegroundBrushKey;
            }
        }
        /// <summary>
        /// Tab selection uses three names: ExceptionTabSelected, ExceptionTabSelectedHover and
        /// ExceptionTabUnSelected. That gives six keys across this property and the next five.
        /// </summary>
        public static ThemeResourceKey ExceptionTabSelectedColorKey
        {
            get
            {
                if (_ExceptionTabSelectedColorKey == null)
                {
                    _ExceptionTabSelectedColorKey = new ThemeResourceKey(
                        Category, "ExceptionTabSelected", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionTabSelectedColorKey;
            }
        }

        public static ThemeResourceKey ExceptionTabSelectedBrushKey
        {
            get
            {
                if (_ExceptionTabSelectedBrushKey == null)
                {
                    _ExceptionTabSelectedBrushKey = new ThemeResourceKey(
                        Category, "ExceptionTabSelected", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionTabSelectedBrushKey;
            }
        }
        /// <summary>
        /// ExceptionTabSelectedHover is a separate name from ExceptionTabSelected, so its keys are
        /// cached in their own fields and never share objects with the keys above.
        /// </summary>
        public static ThemeResourceKey ExceptionTabSelectedHoverColorKey
        {
            get
            {
                if (_ExceptionTabSelectedHoverColorKey == null)
                {
                    _ExceptionTabSelectedHoverColorKey = new ThemeResourceKey(
                        Category, "ExceptionTabSelectedHover", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionTabSelectedHoverColorKey;
            }
        }

        public static ThemeResourceKey ExceptionTabSelectedHoverBrushKey
        {
            get
            {
                if (_ExceptionTabSelectedHoverBrushKey == null)
                {
                    _ExceptionTabSelectedHoverBrushKey = new ThemeResourceKey(
                        Category, "ExceptionTabSelectedHover", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionTabSelectedHoverBrushKey;
            }
        }
        /// <summary>
        /// The name string is written ExceptionTabUnSelected, with a capital S, and the theme entry
        /// must use that same spelling.
        /// </summary>
        public static ThemeResourceKey ExceptionTabUnSelectedColorKey
        {
            get
            {
                if (_ExceptionTabUnSelectedColorKey == null)
                {
                    _ExceptionTabUnSelectedColorKey = new ThemeResourceKey(
                        Category, "ExceptionTabUnSelected", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionTabUnSelectedColorKey;
            }
        }

        public static ThemeResourceKey ExceptionTabUnSelectedBrushKey
        {
            get
            {
                if (_ExceptionTabUnSelectedBrushKey == null)
                {
                    _ExceptionTabUnSelectedBrushKey = new ThemeResourceKey(
                        Category, "ExceptionTabUnSelected", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionTabUnSelectedBrushKey;
            }
        }
        /// <summary>
        /// ExceptionWindowBorderBrush ends in Brush, like ExceptionTabBorderBrush, which is why the
        /// property below ends in BrushBrushKey.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowBorderBrushColorKey
        {
            get
            {
                if (_ExceptionWindowBorderBrushColorKey == null)
                {
                    _ExceptionWindowBorderBrushColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowBorderBrush", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowBorderBrushColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowBorderBrushBrushKey
        {
            get
            {
                if (_ExceptionWindowBorderBrushBrushKey == null)
                {
                    _ExceptionWindowBorderBrushBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowBorderBrush", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowBorderBrushBrushKey;
            }
        }
        /// <summary>
        /// Window buttons use four names: ExceptionWindowButtonBackground, its Hover form,
        /// ExceptionWindowSelectedButtonBackground and its Hover form. Each name yields one Color
        /// key and one Brush key, so eight properties cover them.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowButtonBackgroundColorKey
        {
            get
            {
                if (_ExceptionWindowButtonBackgroundColorKey == null)
                {
                    _ExceptionWindowButtonBackgroundColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowButtonBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowButtonBackgroundColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowButtonBackgroundBrushKey
        {
            get
            {
                if (_ExceptionWindowButtonBackgroundBrushKey == null)
                {
                    _ExceptionWindowButtonBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowButtonBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowButtonBackgroundBrushKey;
            }
        }
        /// <summary>
        /// The Hover name appends Hover to ExceptionWindowButtonBackground, so it is a distinct
        /// theme entry with its own Color and Brush keys.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowButtonBackgroundHoverColorKey
        {
            get
            {
                if (_ExceptionWindowButtonBackgroundHoverColorKey == null)
                {
                    _ExceptionWindowButtonBackgroundHoverColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowButtonBackgroundHover", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowButtonBackgroundHoverColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowButtonBackgroundHoverBrushKey
        {
            get
            {
                if (_ExceptionWindowButtonBackgroundHoverBrushKey == null)
                {
                    _ExceptionWindowButtonBackgroundHoverBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowButtonBackgroundHover", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowButtonBackgroundHoverBrushKey;
            }
        }
        /// <summary>
        /// The close button has a single name, ExceptionWindowCloseButtonBackground, with no Hover
        /// or selected variant among these keys.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowCloseButtonBackgroundColorKey
        {
            get
            {
                if (_ExceptionWindowCloseButtonBackgroundColorKey == null)
                {
                    _ExceptionWindowCloseButtonBackgroundColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowCloseButtonBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowCloseButtonBackgroundColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowCloseButtonBackgroundBrushKey
        {
            get
            {
                if (_ExceptionWindowCloseButtonBackgroundBrushKey == null)
                {
                    _ExceptionWindowCloseButtonBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowCloseButtonBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowCloseButtonBackgroundBrushKey;
            }
        }
        /// <summary>
        /// The key name string must match the theme entry exactly as
        /// ExceptionWindowGridSpliterBackground is written here, because the lookup uses this
        /// string and not the property name.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowGridSpliterBackgroundColorKey
        {
            get
            {
                if (_ExceptionWindowGridSpliterBackgroundColorKey == null)
                {
                    _ExceptionWindowGridSpliterBackgroundColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowGridSpliterBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowGridSpliterBackgroundColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowGridSpliterBackgroundBrushKey
        {
            get
            {
                if (_ExceptionWindowGridSpliterBackgroundBrushKey == null)
                {
                    _ExceptionWindowGridSpliterBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowGridSpliterBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowGridSpliterBackgroundBrushKey;
            }
        }
        /// <summary>
        /// List view items use two names, ExceptionWindowListViewItemBackground and
        /// ExceptionWindowListViewItemBorder, and each has a Color key and a Brush key.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowListViewItemBackgroundColorKey
        {
            get
            {
                if (_ExceptionWindowListViewItemBackgroundColorKey == null)
                {
                    _ExceptionWindowListViewItemBackgroundColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowListViewItemBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowListViewItemBackgroundColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowListViewItemBackgroundBrushKey
        {
            get
            {
                if (_ExceptionWindowListViewItemBackgroundBrushKey == null)
                {
                    _ExceptionWindowListViewItemBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowListViewItemBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowListViewItemBackgroundBrushKey;
            }
        }
        /// <summary>
        /// This is the Color half of the ExceptionWindowListViewItemBorder pair and is cached apart
        /// from the background keys above.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowListViewItemBorderColorKey
        {
            get
            {
                if (_ExceptionWindowListViewItemBorderColorKey == null)
                {
                    _ExceptionWindowListViewItemBorderColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowListViewItemBorder", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowListViewItemBorderColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowListViewItemBorderBrushKey
        {
            get
            {
                if (_ExceptionWindowListViewItemBorderBrushKey == null)
                {
                    _ExceptionWindowListViewItemBorderBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowListViewItemBorder", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowListViewItemBorderBrushKey;
            }
        }
        /// <summary>
        /// ExceptionWindowSelectedButtonBackground is a different name from
        /// ExceptionWindowButtonBackground, so selected buttons get separate keys rather than a
        /// different key type for the same name.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowSelectedButtonBackgroundColorKey
        {
            get
            {
                if (_ExceptionWindowSelectedButtonBackgroundColorKey == null)
                {
                    _ExceptionWindowSelectedButtonBackgroundColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowSelectedButtonBackground", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowSelectedButtonBackgroundColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowSelectedButtonBackgroundBrushKey
        {
            get
            {
                if (_ExceptionWindowSelectedButtonBackgroundBrushKey == null)
                {
                    _ExceptionWindowSelectedButtonBackgroundBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowSelectedButtonBackground", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowSelectedButtonBackgroundBrushKey;
            }
        }
        /// <summary>
        /// This is the last Hover name in the class. Like the others, it is built on first read and
        /// reused afterward.
        /// </summary>
        public static ThemeResourceKey ExceptionWindowSelectedButtonBackgroundHoverColorKey
        {
            get
            {
                if (_ExceptionWindowSelectedButtonBackgroundHoverColorKey == null)
                {
                    _ExceptionWindowSelectedButtonBackgroundHoverColorKey = new ThemeResourceKey(
                        Category, "ExceptionWindowSelectedButtonBackgroundHover", ThemeResourceKeyType.BackgroundColor);
                }
                return _ExceptionWindowSelectedButtonBackgroundHoverColorKey;
            }
        }

        public static ThemeResourceKey ExceptionWindowSelectedButtonBackgroundHoverBrushKey
        {
            get
            {
                if (_ExceptionWindowSelectedButtonBackgroundHoverBrushKey == null)
                {
                    _ExceptionWindowSelectedButtonBackgroundHoverBrushKey = new ThemeResourceKey(
                        Category, "ExceptionWindowSelectedButtonBackgroundHover", ThemeResourceKeyType.BackgroundBrush);
                }
                return _ExceptionWindowSelectedButtonBackgroundHoverBrushKey;
            }
        }
        /// <summary>
        /// The HUD icon pair is created the same way as every other key here: Category, the name
        /// string and BackgroundColor for this Color half.
        /// </summary>
        public static ThemeResourceKey GoTo_ExceptionHUDIconColorKey
        {
            get
            {
                if (_GoTo_ExceptionHUDIconColorKey == null)
                {
                    _GoTo_ExceptionHUDIconColorKey = new ThemeResourceKey(
                        Category, "GoTo_ExceptionHUDIcon", ThemeResourceKeyType.BackgroundColor);
                }
                return _GoTo_ExceptionHUDIconColorKey;
            }
        }

        /// <summary>
        /// This is the Brush half of the GoTo_ExceptionHUDIcon pair. Reading it does not create the
        /// Color key, because each getter fills only its own field.
        /// </summary>
        public static ThemeResourceKey GoTo_ExceptionHUDIconBrushKey
        {
            get
            {
                if (_GoTo_ExceptionHUDIconBrushKey == null)
                {
                    _GoTo_ExceptionHUDIconBrushKey = new ThemeResourceKey(
                        Category, "GoTo_ExceptionHUDIcon", ThemeResourceKeyType.BackgroundBrush);
                }
                return _GoTo_ExceptionHUDIconBrushKey;
            }
        }
    }
}
