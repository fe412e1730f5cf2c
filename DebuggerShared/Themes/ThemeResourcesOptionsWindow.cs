/*
 * Supplies a fixed set of Visual Studio theme resource keys, all under one category GUID, that
 * themed UI can use to look up colors and brushes. For each of 24 resource names the class exposes
 * a pair of static properties: one key of type BackgroundColor and one of type BackgroundBrush,
 * both built from the same name string. Each property creates its key on first read, stores it in
 * a private static field and returns that stored instance on later reads. There is no other state
 * and no required call order, so any property can be read first.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    /// <summary>
    /// Holds only static members and instances carry no state, so callers read the properties off
    /// the type itself, for example ThemeResourcesOptionsWindow.BrowseButtonBackgroundBrushKey.
    /// </summary>
    public class ThemeResourcesOptionsWindow
    {
        /// <summary>
        /// Category passed into every key built below, so all 48 keys share it and differ only by
        /// name string and key type. Changing this value moves every key to a new category at once.
        /// Theme colors are looked up by category together with name, so colors defined under a
        /// different GUID would not be found through these keys.
        /// </summary>
        public static readonly Guid Category = new Guid("fa76ce1d-2631-4ee8-b719-24e29543db95");
        /// <summary>
        /// Backing fields for the lazily built keys, one per public property. Each stays null until
        /// its property is first read, and nothing in this class resets it afterwards.
        /// </summary>
        static ThemeResourceKey _AnnotationPrimaryColorClassicOptionColorKey;
        static ThemeResourceKey _AnnotationPrimaryColorClassicOptionBrushKey;
        static ThemeResourceKey _AnnotationPrimaryColorMiminalOptionColorKey;
        static ThemeResourceKey _AnnotationPrimaryColorMiminalOptionBrushKey;
        static ThemeResourceKey _AnnotationPrimaryColorOption1ColorKey;
        static ThemeResourceKey _AnnotationPrimaryColorOption1BrushKey;
        static ThemeResourceKey _AnnotationPrimaryColorOption2ColorKey;
        static ThemeResourceKey _AnnotationPrimaryColorOption2BrushKey;
        static ThemeResourceKey _AnnotationPrimaryColorOption3ColorKey;
        static ThemeResourceKey _AnnotationPrimaryColorOption3BrushKey;
        /// <summary>
        /// Secondary annotation fields mirror the primary set: the same five variants Classic,
        /// Miminal, Option1, Option2 and Option3, each with a color field and a brush field.
        /// </summary>
        static ThemeResourceKey _AnnotationSecondaryColorClassicOptionColorKey;
        static ThemeResourceKey _AnnotationSecondaryColorClassicOptionBrushKey;
        static ThemeResourceKey _AnnotationSecondaryColorMiminalOptionColorKey;
        static ThemeResourceKey _AnnotationSecondaryColorMiminalOptionBrushKey;
        static ThemeResourceKey _AnnotationSecondaryColorOption1ColorKey;
        static ThemeResourceKey _AnnotationSecondaryColorOption1BrushKey;
        static ThemeResourceKey _AnnotationSecondaryColorOption2ColorKey;
        static ThemeResourceKey _AnnotationSecondaryColorOption2BrushKey;
        static ThemeResourceKey _AnnotationSecondaryColorOption3ColorKey;
        static ThemeResourceKey _AnnotationSecondaryColorOption3BrushKey;
        /// <summary>
        /// Browse button fields cover two names, background and border brush, with no variant
        /// suffix, unlike the annotation and statement groups.
        /// </summary>
        static ThemeResourceKey _BrowseButtonBackgroundColorKey;
        static ThemeResourceKey _BrowseButtonBackgroundBrushKey;
        static ThemeResourceKey _BrowseButtonBorderBrushColorKey;
        static ThemeResourceKey _BrowseButtonBorderBrushBrushKey;
        /// <summary>
        /// False statement background fields return to the five-variant pattern, with one color
        /// field and one brush field per variant.
        /// </summary>
        static ThemeResourceKey _FalseStatementBackgroundClassicOptionColorKey;
        static ThemeResourceKey _FalseStatementBackgroundClassicOptionBrushKey;
        static ThemeResourceKey _FalseStatementBackgroundMiminalOptionColorKey;
        static ThemeResourceKey _FalseStatementBackgroundMiminalOptionBrushKey;
        static ThemeResourceKey _FalseStatementBackgroundOption1ColorKey;
        static ThemeResourceKey _FalseStatementBackgroundOption1BrushKey;
        static ThemeResourceKey _FalseStatementBackgroundOption2ColorKey;
        static ThemeResourceKey _FalseStatementBackgroundOption2BrushKey;
        static ThemeResourceKey _FalseStatementBackgroundOption3ColorKey;
        static ThemeResourceKey _FalseStatementBackgroundOption3BrushKey;
        /// <summary>
        /// Options window fields cover the main background and main foreground, one color field and
        /// one brush field each.
        /// </summary>
        static ThemeResourceKey _OptionsWindowMainBackgroundColorKey;
        static ThemeResourceKey _OptionsWindowMainBackgroundBrushKey;
        static ThemeResourceKey _OptionsWindowMainForegroundColorKey;
        static ThemeResourceKey _OptionsWindowMainForegroundBrushKey;
        /// <summary>
        /// True statement background fields are the last five-variant group and pair name for name
        /// with the false statement fields above.
        /// </summary>
        static ThemeResourceKey _TrueStatementBackgroundClassicOptionColorKey;
        static ThemeResourceKey _TrueStatementBackgroundClassicOptionBrushKey;
        static ThemeResourceKey _TrueStatementBackgroundMiminalOptionColorKey;
        static ThemeResourceKey _TrueStatementBackgroundMiminalOptionBrushKey;
        static ThemeResourceKey _TrueStatementBackgroundOption1ColorKey;
        static ThemeResourceKey _TrueStatementBackgroundOption1BrushKey;
        static ThemeResourceKey _TrueStatementBackgroundOption2ColorKey;
        static ThemeResourceKey _TrueStatementBackgroundOption2BrushKey;
        static ThemeResourceKey _TrueStatementBackgroundOption3ColorKey;
        static ThemeResourceKey _TrueStatementBackgroundOption3BrushKey;

        /// <summary>
        /// On the first read the field is null, so the right side of ?? runs: it builds a key from
        /// Category, the name string and BackgroundColor, the assignment stores it in the field,
        /// and the value of that assignment is returned. On every later read the field is non-null
        /// and ?? returns it without building anything, so callers get the same instance each time.
        /// Every property below follows this exact pattern.
        /// </summary>
        public static ThemeResourceKey AnnotationPrimaryColorClassicOptionColorKey
        {
            get
            { return _AnnotationPrimaryColorClassicOptionColorKey ?? (_AnnotationPrimaryColorClassicOptionColorKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorClassicOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        /// <summary>
        /// Brush counterpart of the property above, with the same category and the same name
        /// string; only the key type changes to BackgroundBrush. The color and brush keys of a pair
        /// are told apart by that type alone, so a name string edited in one must also be edited in
        /// the other, or the pair splits across two resource names.
        /// </summary>
        public static ThemeResourceKey AnnotationPrimaryColorClassicOptionBrushKey
        {
            get
            { return _AnnotationPrimaryColorClassicOptionBrushKey ?? (_AnnotationPrimaryColorClassicOptionBrushKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorClassicOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// The name string is matched as written, including Miminal, so any edit to it changes
        /// which resource the key refers to; the property and field names carry the same spelling.
        /// </summary>
        public static ThemeResourceKey AnnotationPrimaryColorMiminalOptionColorKey
        {
            get
            { return _AnnotationPrimaryColorMiminalOptionColorKey ?? (_AnnotationPrimaryColorMiminalOptionColorKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorMiminalOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationPrimaryColorMiminalOptionBrushKey
        {
            get
            { return _AnnotationPrimaryColorMiminalOptionBrushKey ?? (_AnnotationPrimaryColorMiminalOptionBrushKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorMiminalOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// Option1 through Option3 put their suffix straight into the name string. Each of the five
        /// annotation primary variants therefore yields a distinct name, giving ten distinct name
        /// and type combinations in this group.
        /// </summary>
        public static ThemeResourceKey AnnotationPrimaryColorOption1ColorKey
        {
            get
            { return _AnnotationPrimaryColorOption1ColorKey ?? (_AnnotationPrimaryColorOption1ColorKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorOption1", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationPrimaryColorOption1BrushKey
        {
            get
            { return _AnnotationPrimaryColorOption1BrushKey ?? (_AnnotationPrimaryColorOption1BrushKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorOption1", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey AnnotationPrimaryColorOption2ColorKey
        {
            get
            { return _AnnotationPrimaryColorOption2ColorKey ?? (_AnnotationPrimaryColorOption2ColorKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorOption2", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationPrimaryColorOption2BrushKey
        {
            get
            { return _AnnotationPrimaryColorOption2BrushKey ?? (_AnnotationPrimaryColorOption2BrushKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorOption2", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey AnnotationPrimaryColorOption3ColorKey
        {
            get
            { return _AnnotationPrimaryColorOption3ColorKey ?? (_AnnotationPrimaryColorOption3ColorKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorOption3", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationPrimaryColorOption3BrushKey
        {
            get
            { return _AnnotationPrimaryColorOption3BrushKey ?? (_AnnotationPrimaryColorOption3BrushKey = new ThemeResourceKey(Category, "AnnotationPrimaryColorOption3", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// Secondary annotation keys repeat the primary group, with Secondary in place of Primary
        /// in the name string. Nothing in this class links a primary key to its secondary one, so
        /// any pairing is up to the code that reads them.
        /// </summary>
        public static ThemeResourceKey AnnotationSecondaryColorClassicOptionColorKey
        {
            get
            { return _AnnotationSecondaryColorClassicOptionColorKey ?? (_AnnotationSecondaryColorClassicOptionColorKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorClassicOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorClassicOptionBrushKey
        {
            get
            { return _AnnotationSecondaryColorClassicOptionBrushKey ?? (_AnnotationSecondaryColorClassicOptionBrushKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorClassicOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorMiminalOptionColorKey
        {
            get
            { return _AnnotationSecondaryColorMiminalOptionColorKey ?? (_AnnotationSecondaryColorMiminalOptionColorKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorMiminalOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorMiminalOptionBrushKey
        {
            get
            { return _AnnotationSecondaryColorMiminalOptionBrushKey ?? (_AnnotationSecondaryColorMiminalOptionBrushKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorMiminalOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorOption1ColorKey
        {
            get
            { return _AnnotationSecondaryColorOption1ColorKey ?? (_AnnotationSecondaryColorOption1ColorKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorOption1", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorOption1BrushKey
        {
            get
            { return _AnnotationSecondaryColorOption1BrushKey ?? (_AnnotationSecondaryColorOption1BrushKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorOption1", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorOption2ColorKey
        {
            get
            { return _AnnotationSecondaryColorOption2ColorKey ?? (_AnnotationSecondaryColorOption2ColorKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorOption2", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorOption2BrushKey
        {
            get
            { return _AnnotationSecondaryColorOption2BrushKey ?? (_AnnotationSecondaryColorOption2BrushKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorOption2", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorOption3ColorKey
        {
            get
            { return _AnnotationSecondaryColorOption3ColorKey ?? (_AnnotationSecondaryColorOption3ColorKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorOption3", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey AnnotationSecondaryColorOption3BrushKey
        {
            get
            { return _AnnotationSecondaryColorOption3BrushKey ?? (_AnnotationSecondaryColorOption3BrushKey = new ThemeResourceKey(Category, "AnnotationSecondaryColorOption3", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// Browse button keys have no variant suffix, so there is one background color key and one
        /// background brush key for the button.
        /// </summary>
        public static ThemeResourceKey BrowseButtonBackgroundColorKey
        {
            get
            { return _BrowseButtonBackgroundColorKey ?? (_BrowseButtonBackgroundColorKey = new ThemeResourceKey(Category, "BrowseButtonBackground", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey BrowseButtonBackgroundBrushKey
        {
            get
            { return _BrowseButtonBackgroundBrushKey ?? (_BrowseButtonBackgroundBrushKey = new ThemeResourceKey(Category, "BrowseButtonBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// This name string already ends in Brush, which is why the property names end in
        /// BrushColorKey and BrushBrushKey. The key type, not the name, decides whether a color or
        /// a brush is looked up.
        /// </summary>
        public static ThemeResourceKey BrowseButtonBorderBrushColorKey
        {
            get
            { return _BrowseButtonBorderBrushColorKey ?? (_BrowseButtonBorderBrushColorKey = new ThemeResourceKey(Category, "BrowseButtonBorderBrush", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey BrowseButtonBorderBrushBrushKey
        {
            get
            { return _BrowseButtonBorderBrushBrushKey ?? (_BrowseButtonBorderBrushBrushKey = new ThemeResourceKey(Category, "BrowseButtonBorderBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// False statement keys use the same five suffixes as the annotation groups. Each suffix
        /// gives its own name string, so changing the key for one variant leaves the other variants
        /// untouched.
        /// </summary>
        public static ThemeResourceKey FalseStatementBackgroundClassicOptionColorKey
        {
            get
            { return _FalseStatementBackgroundClassicOptionColorKey ?? (_FalseStatementBackgroundClassicOptionColorKey = new ThemeResourceKey(Category, "FalseStatementBackgroundClassicOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundClassicOptionBrushKey
        {
            get
            { return _FalseStatementBackgroundClassicOptionBrushKey ?? (_FalseStatementBackgroundClassicOptionBrushKey = new ThemeResourceKey(Category, "FalseStatementBackgroundClassicOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundMiminalOptionColorKey
        {
            get
            { return _FalseStatementBackgroundMiminalOptionColorKey ?? (_FalseStatementBackgroundMiminalOptionColorKey = new ThemeResourceKey(Category, "FalseStatementBackgroundMiminalOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundMiminalOptionBrushKey
        {
            get
            { return _FalseStatementBackgroundMiminalOptionBrushKey ?? (_FalseStatementBackgroundMiminalOptionBrushKey = new ThemeResourceKey(Category, "FalseStatementBackgroundMiminalOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// Numbered options work as in the annotation groups: the digit is part of the name string,
        /// so Option1, Option2 and Option3 are separate resources.
        /// </summary>
        public static ThemeResourceKey FalseStatementBackgroundOption1ColorKey
        {
            get
            { return _FalseStatementBackgroundOption1ColorKey ?? (_FalseStatementBackgroundOption1ColorKey = new ThemeResourceKey(Category, "FalseStatementBackgroundOption1", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundOption1BrushKey
        {
            get
            { return _FalseStatementBackgroundOption1BrushKey ?? (_FalseStatementBackgroundOption1BrushKey = new ThemeResourceKey(Category, "FalseStatementBackgroundOption1", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundOption2ColorKey
        {
            get
            { return _FalseStatementBackgroundOption2ColorKey ?? (_FalseStatementBackgroundOption2ColorKey = new ThemeResourceKey(Category, "FalseStatementBackgroundOption2", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundOption2BrushKey
        {
            get
            { return _FalseStatementBackgroundOption2BrushKey ?? (_FalseStatementBackgroundOption2BrushKey = new ThemeResourceKey(Category, "FalseStatementBackgroundOption2", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundOption3ColorKey
        {
            get
            { return _FalseStatementBackgroundOption3ColorKey ?? (_FalseStatementBackgroundOption3ColorKey = new ThemeResourceKey(Category, "FalseStatementBackgroundOption3", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey FalseStatementBackgroundOption3BrushKey
        {
            get
            { return _FalseStatementBackgroundOption3BrushKey ?? (_FalseStatementBackgroundOption3BrushKey = new ThemeResourceKey(Category, "FalseStatementBackgroundOption3", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// Options window keys name the main background, with the usual color and brush pair.
        /// </summary>
        public static ThemeResourceKey OptionsWindowMainBackgroundColorKey
        {
            get
            { return _OptionsWindowMainBackgroundColorKey ?? (_OptionsWindowMainBackgroundColorKey = new ThemeResourceKey(Category, "OptionsWindowMainBackground", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey OptionsWindowMainBackgroundBrushKey
        {
            get
            { return _OptionsWindowMainBackgroundBrushKey ?? (_OptionsWindowMainBackgroundBrushKey = new ThemeResourceKey(Category, "OptionsWindowMainBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// The foreground entry is also created with the BackgroundColor and BackgroundBrush key
        /// types, as every key in this class is. Only the resource name sets it apart from the main
        /// background entry.
        /// </summary>
        public static ThemeResourceKey OptionsWindowMainForegroundColorKey
        {
            get
            { return _OptionsWindowMainForegroundColorKey ?? (_OptionsWindowMainForegroundColorKey = new ThemeResourceKey(Category, "OptionsWindowMainForeground", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey OptionsWindowMainForegroundBrushKey
        {
            get
            { return _OptionsWindowMainForegroundBrushKey ?? (_OptionsWindowMainForegroundBrushKey = new ThemeResourceKey(Category, "OptionsWindowMainForeground", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// True statement keys mirror the false statement group variant for variant and differ only
        /// by the True prefix in the name string.
        /// </summary>
        public static ThemeResourceKey TrueStatementBackgroundClassicOptionColorKey
        {
            get
            { return _TrueStatementBackgroundClassicOptionColorKey ?? (_TrueStatementBackgroundClassicOptionColorKey = new ThemeResourceKey(Category, "TrueStatementBackgroundClassicOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey TrueStatementBackgroundClassicOptionBrushKey
        {
            get
            { return _TrueStatementBackgroundClassicOptionBrushKey ?? (_TrueStatementBackgroundClassicOptionBrushKey = new ThemeResourceKey(Category, "TrueStatementBackgroundClassicOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey TrueStatementBackgroundMiminalOptionColorKey
        {
            get
            { return _TrueStatementBackgroundMiminalOptionColorKey ?? (_TrueStatementBackgroundMiminalOptionColorKey = new ThemeResourceKey(Category, "TrueStatementBackgroundMiminalOption", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey TrueStatementBackgroundMiminalOptionBrushKey
        {
            get
            { return _TrueStatementBackgroundMiminalOptionBrushKey ?? (_TrueStatementBackgroundMiminalOptionBrushKey = new ThemeResourceKey(Category, "TrueStatementBackgroundMiminalOption", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// As in the false statement group, each numbered option has its own name string and its
        /// own pair of keys.
        /// </summary>
        public static ThemeResourceKey TrueStatementBackgroundOption1ColorKey
        {
            get
            { return _TrueStatementBackgroundOption1ColorKey ?? (_TrueStatementBackgroundOption1ColorKey = new ThemeResourceKey(Category, "TrueStatementBackgroundOption1", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey TrueStatementBackgroundOption1BrushKey
        {
            get
            { return _TrueStatementBackgroundOption1BrushKey ?? (_TrueStatementBackgroundOption1BrushKey = new ThemeResourceKey(Category, "TrueStatementBackgroundOption1", ThemeResourceKeyType.BackgroundBrush)); }
        }

        public static ThemeResourceKey TrueStatementBackgroundOption2ColorKey
        {
            get
            { return _TrueStatementBackgroundOption2ColorKey ?? (_TrueStatementBackgroundOption2ColorKey = new ThemeResourceKey(Category, "TrueStatementBackgroundOption2", ThemeResourceKeyType.BackgroundColor)); }
        }

        public static ThemeResourceKey TrueStatementBackgroundOption2BrushKey
        {
            get
            { return _TrueStatementBackgroundOption2BrushKey ?? (_TrueStatementBackgroundOption2BrushKey = new ThemeResourceKey(Category, "TrueStatementBackgroundOption2", ThemeResourceKeyType.BackgroundBrush)); }
        }

        /// <summary>
        /// Last variant of the true statement group. Adding another themed resource means adding
        /// two backing fields and two properties in this same pattern, sharing one name string
        /// under Category.
        /// </summary>
        public static ThemeResourceKey TrueStatementBackgroundOption3ColorKey
        {
            get
            { return _TrueStatementBackgroundOption3ColorKey ?? (_TrueStatementBackgroundOption3ColorKey = new ThemeResourceKey(Category, "TrueStatementBackgroundOption3", ThemeResourceKeyType.BackgroundColor)); }
        }

        /// <summary>
        /// Brush key closing the class; like every brush key above it pairs with the color key of
        /// the same name and uses BackgroundBrush as its key type.
        /// </summary>
        public static ThemeResourceKey TrueStatementBackgroundOption3BrushKey
        {
            get
            { return _TrueStatementBackgroundOption3BrushKey ?? (_TrueStatementBackgroundOption3BrushKey = new ThemeResourceKey(Category, "TrueStatementBackgroundOption3", ThemeResourceKeyType.BackgroundBrush)); }
        }
    }
}
