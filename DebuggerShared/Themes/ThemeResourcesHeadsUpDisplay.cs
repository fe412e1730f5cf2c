/*
 * Publishes Visual Studio theme resource keys that all share one category Guid: sixteen resource
 * names, each with one key of type BackgroundColor and one of type BackgroundBrush, for thirty-two
 * keys in all. Each key is a static read-only property that builds its key the first time it is
 * read and caches it in a matching private static field, so later reads return that same object.
 * No call order is needed: any property can be read first, and the keys share nothing but
 * Category.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesHeadsUpDisplay
    {
        /// <summary>
        /// Category is the first part of every key built below, so changing it gives all thirty-two
        /// keys a different category. Because it is a static field with an initializer, it is set
        /// before any property can read it to build a key.
        /// </summary>
        public static readonly Guid Category = new Guid("e8bbcd68-ffa5-4e4f-88db-86565ed63c44");
        /// <summary>
        /// Each backing cache belongs to one property. It stays null until that property is first
        /// read, because static reference fields start as null and only their own property ever
        /// assigns them.
        /// </summary>
        static ThemeResourceKey _AnnotationBackgroundHighlightedColorKey;
        static ThemeResourceKey _AnnotationBackgroundHighlightedBrushKey;
        /// <summary>
        /// Fields come in Color/Brush pairs that share one resource name string. A pair differs
        /// only in the ThemeResourceKeyType passed when its key is built.
        /// </summary>
        static ThemeResourceKey _AnnotationBorderClassicColorKey;
        static ThemeResourceKey _AnnotationBorderClassicBrushKey;
        static ThemeResourceKey _AnnotationBorderCostumColorKey;
        static ThemeResourceKey _AnnotationBorderCostumBrushKey;
        static ThemeResourceKey _AnnotationBorderHighlightedClassicColorKey;
        static ThemeResourceKey _AnnotationBorderHighlightedClassicBrushKey;
        static ThemeResourceKey _AnnotationBorderHighlightedCostumColorKey;
        static ThemeResourceKey _AnnotationBorderHighlightedCostumBrushKey;
        static ThemeResourceKey _AnnotationForegroundClassicColorKey;
        static ThemeResourceKey _AnnotationForegroundClassicBrushKey;
        static ThemeResourceKey _AnnotationForegroundCostumColorKey;
        static ThemeResourceKey _AnnotationForegroundCostumBrushKey;
        static ThemeResourceKey _AnnotationStarredNameForegroundClassicColorKey;
        static ThemeResourceKey _AnnotationStarredNameForegroundClassicBrushKey;
        static ThemeResourceKey _AnnotationValueForegroundClassicColorKey;
        static ThemeResourceKey _AnnotationValueForegroundClassicBrushKey;
        static ThemeResourceKey _AnnotationValueForegroundCostumColorKey;
        static ThemeResourceKey _AnnotationValueForegroundCostumBrushKey;
        static ThemeResourceKey _FalseStatementBackgroundColorKey;
        static ThemeResourceKey _FalseStatementBackgroundBrushKey;
        static ThemeResourceKey _GlassesIconClassicColorKey;
        static ThemeResourceKey _GlassesIconClassicBrushKey;
        static ThemeResourceKey _GlassesIconCustomColorKey;
        static ThemeResourceKey _GlassesIconCustomBrushKey;
        static ThemeResourceKey _GlassesIconDisabledColorKey;
        static ThemeResourceKey _GlassesIconDisabledBrushKey;
        static ThemeResourceKey _GlassesIconHoverColorKey;
        static ThemeResourceKey _GlassesIconHoverBrushKey;
        static ThemeResourceKey _TrueStatementBackgroundColorKey;
        static ThemeResourceKey _TrueStatementBackgroundBrushKey;

        /// <summary>
        /// Worked trace: on the first read, _AnnotationBackgroundHighlightedColorKey is null, so a
        /// key of (Category, "AnnotationBackgroundHighlighted", BackgroundColor) is created, stored
        /// and returned. A second read finds the field set and returns that same instance without
        /// allocating.
        /// </summary>
        public static ThemeResourceKey AnnotationBackgroundHighlightedColorKey
        {
            get
            {
                // When the field is set, ?? returns it directly. Otherwise the assignment in
                // parentheses runs, and its value, the new key, becomes the return value, so
                // storing the key and returning it happen in one expression.
                return _AnnotationBackgroundHighlightedColorKey
                    ?? (_AnnotationBackgroundHighlightedColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBackgroundHighlighted", ThemeResourceKeyType.BackgroundColor));
            }
        }
        /// <summary>
        /// This key uses the same name string as AnnotationBackgroundHighlightedColorKey. Only the
        /// BackgroundBrush type sets it apart, so it asks for a Brush where the other asks for a
        /// Color.
        /// </summary>
        public static ThemeResourceKey AnnotationBackgroundHighlightedBrushKey
        {
            get
            {
                return _AnnotationBackgroundHighlightedBrushKey
                    ?? (_AnnotationBackgroundHighlightedBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBackgroundHighlighted", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// AnnotationBorderClassic and AnnotationBorderCostum below are separate resource names,
        /// each with its own pair. Choosing between them is left to the code that reads these keys.
        /// </summary>
        public static ThemeResourceKey AnnotationBorderClassicColorKey
        {
            get
            {
                return _AnnotationBorderClassicColorKey
                    ?? (_AnnotationBorderClassicColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderClassic", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationBorderClassicBrushKey
        {
            get
            {
                return _AnnotationBorderClassicBrushKey
                    ?? (_AnnotationBorderClassicBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderClassic", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The string "AnnotationBorderCostum" is the name part of the key exactly as written.
        /// Altering its spelling here alone would produce a different key from the one the theme
        /// data is looked up by.
        /// </summary>
        public static ThemeResourceKey AnnotationBorderCostumColorKey
        {
            get
            {
                return _AnnotationBorderCostumColorKey
                    ?? (_AnnotationBorderCostumColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderCostum", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationBorderCostumBrushKey
        {
            get
            {
                return _AnnotationBorderCostumBrushKey
                    ?? (_AnnotationBorderCostumBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderCostum", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// Only the border names have Highlighted forms split into Classic and Costum. The
        /// background has a single highlighted name, AnnotationBackgroundHighlighted, with no such
        /// split.
        /// </summary>
        public static ThemeResourceKey AnnotationBorderHighlightedClassicColorKey
        {
            get
            {
                return _AnnotationBorderHighlightedClassicColorKey
                    ?? (_AnnotationBorderHighlightedClassicColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderHighlightedClassic", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationBorderHighlightedClassicBrushKey
        {
            get
            {
                return _AnnotationBorderHighlightedClassicBrushKey
                    ?? (_AnnotationBorderHighlightedClassicBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderHighlightedClassic", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey AnnotationBorderHighlightedCostumColorKey
        {
            get
            {
                return _AnnotationBorderHighlightedCostumColorKey
                    ?? (_AnnotationBorderHighlightedCostumColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderHighlightedCostum", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationBorderHighlightedCostumBrushKey
        {
            get
            {
                return _AnnotationBorderHighlightedCostumBrushKey
                    ?? (_AnnotationBorderHighlightedCostumBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationBorderHighlightedCostum", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// The name speaks of foreground, but this key, like every key in the class, is built with
        /// a background key type. Code that builds a key for the same name with another type would
        /// get a different key.
        /// </summary>
        public static ThemeResourceKey AnnotationForegroundClassicColorKey
        {
            get
            {
                return _AnnotationForegroundClassicColorKey
                    ?? (_AnnotationForegroundClassicColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationForegroundClassic", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationForegroundClassicBrushKey
        {
            get
            {
                return _AnnotationForegroundClassicBrushKey
                    ?? (_AnnotationForegroundClassicBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationForegroundClassic", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey AnnotationForegroundCostumColorKey
        {
            get
            {
                return _AnnotationForegroundCostumColorKey
                    ?? (_AnnotationForegroundCostumColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationForegroundCostum", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationForegroundCostumBrushKey
        {
            get
            {
                return _AnnotationForegroundCostumBrushKey
                    ?? (_AnnotationForegroundCostumBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationForegroundCostum", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// StarredName has only a Classic pair; this class defines no Costum counterpart. The
        /// foreground, value and border groups, by contrast, each have both forms.
        /// </summary>
        public static ThemeResourceKey AnnotationStarredNameForegroundClassicColorKey
        {
            get
            {
                return _AnnotationStarredNameForegroundClassicColorKey
                    ?? (_AnnotationStarredNameForegroundClassicColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationStarredNameForegroundClassic", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationStarredNameForegroundClassicBrushKey
        {
            get
            {
                return _AnnotationStarredNameForegroundClassicBrushKey
                    ?? (_AnnotationStarredNameForegroundClassicBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationStarredNameForegroundClassic", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey AnnotationValueForegroundClassicColorKey
        {
            get
            {
                return _AnnotationValueForegroundClassicColorKey
                    ?? (_AnnotationValueForegroundClassicColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationValueForegroundClassic", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationValueForegroundClassicBrushKey
        {
            get
            {
                return _AnnotationValueForegroundClassicBrushKey
                    ?? (_AnnotationValueForegroundClassicBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationValueForegroundClassic", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// Like the other Costum entries, this key reuses the spelling inside its name string. It
        /// is cached separately from the Classic value key above, so reading one never creates the
        /// other.
        /// </summary>
        public static ThemeResourceKey AnnotationValueForegroundCostumColorKey
        {
            get
            {
                return _AnnotationValueForegroundCostumColorKey
                    ?? (_AnnotationValueForegroundCostumColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationValueForegroundCostum", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey AnnotationValueForegroundCostumBrushKey
        {
            get
            {
                return _AnnotationValueForegroundCostumBrushKey
                    ?? (_AnnotationValueForegroundCostumBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "AnnotationValueForegroundCostum", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// FalseStatementBackground and TrueStatementBackground (at the end) form a matching pair
        /// of names. Each has its own Color and Brush keys under the same Category.
        /// </summary>
        public static ThemeResourceKey FalseStatementBackgroundColorKey
        {
            get
            {
                return _FalseStatementBackgroundColorKey
                    ?? (_FalseStatementBackgroundColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "FalseStatementBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey FalseStatementBackgroundBrushKey
        {
            get
            {
                return _FalseStatementBackgroundBrushKey
                    ?? (_FalseStatementBackgroundBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "FalseStatementBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey GlassesIconClassicColorKey
        {
            get
            {
                return _GlassesIconClassicColorKey
                    ?? (_GlassesIconClassicColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconClassic", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey GlassesIconClassicBrushKey
        {
            get
            {
                return _GlassesIconClassicBrushKey
                    ?? (_GlassesIconClassicBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconClassic", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// This name is spelled "GlassesIconCustom", unlike the "Costum" spelling of the annotation
        /// names. The two spellings are distinct lookup names, so neither can stand in for the
        /// other.
        /// </summary>
        public static ThemeResourceKey GlassesIconCustomColorKey
        {
            get
            {
                return _GlassesIconCustomColorKey
                    ?? (_GlassesIconCustomColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconCustom", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey GlassesIconCustomBrushKey
        {
            get
            {
                return _GlassesIconCustomBrushKey
                    ?? (_GlassesIconCustomBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconCustom", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// GlassesIcon has four names (Classic, Custom, Disabled, Hover), each its own resource.
        /// None derives from another; all four are built from Category, name and type alone.
        /// </summary>
        public static ThemeResourceKey GlassesIconDisabledColorKey
        {
            get
            {
                return _GlassesIconDisabledColorKey
                    ?? (_GlassesIconDisabledColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconDisabled", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey GlassesIconDisabledBrushKey
        {
            get
            {
                return _GlassesIconDisabledBrushKey
                    ?? (_GlassesIconDisabledBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconDisabled", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        public static ThemeResourceKey GlassesIconHoverColorKey
        {
            get
            {
                return _GlassesIconHoverColorKey
                    ?? (_GlassesIconHoverColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconHover", ThemeResourceKeyType.BackgroundColor));
            }
        }
        public static ThemeResourceKey GlassesIconHoverBrushKey
        {
            get
            {
                return _GlassesIconHoverBrushKey
                    ?? (_GlassesIconHoverBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "GlassesIconHover", ThemeResourceKeyType.BackgroundBrush));
            }
        }
        /// <summary>
        /// Building this key reads only Category and its own field, so the first access of any one
        /// property creates at most one key.
        /// </summary>
        public static ThemeResourceKey TrueStatementBackgroundColorKey
        {
            get
            {
                return _TrueStatementBackgroundColorKey
                    ?? (_TrueStatementBackgroundColorKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "TrueStatementBackground", ThemeResourceKeyType.BackgroundColor));
            }
        }
        /// <summary>
        /// This is the last of the thirty-two keys. A new key would follow the same pattern: a
        /// private static field, a property with the ?? cache, Category, a name string and one of
        /// the two key types.
        /// </summary>
        public static ThemeResourceKey TrueStatementBackgroundBrushKey
        {
            get
            {
                return _TrueStatementBackgroundBrushKey
                    ?? (_TrueStatementBackgroundBrushKey = new ThemeResourceKey(ThemeResourcesHeadsUpDisplay.Category, "TrueStatementBackground", ThemeResourceKeyType.BackgroundBrush));
            }
        }
    }
}
