/*
 * Defines two static catalogues of Visual Studio theme resource keys: one for text, label,
 * highlight, text box and editor styling, and one for conditional breakpoint styling. Each
 * catalogue has its own category Guid. Every entry is a pair of read-only properties. Each
 * property builds a ThemeResourceKey the first time it is read and caches it in a private static
 * field, so later reads return that same object. The two keys of a pair share one category and one
 * resource name and differ only in key type: one yields a color and the other a brush. The
 * properties can be read in any order, and the two classes share no state.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.ComponentModel.Composition;

// ReSharper disable InconsistentNaming

namespace DebuggerShared.Themes
{
    /// <summary>
    /// Groups fifteen resource names under the Category Guid below, giving thirty key properties. A
    /// key resolves to a value only when the theme defines an entry with the same category and
    /// name.
    /// </summary>
    public class ThemeResourcesText
    {
        /// <summary>
        /// The first argument of every ThemeResourceKey in this class. Changing it moves all
        /// fifteen names to another category at once. Being static readonly, it is set before any
        /// property below can read it.
        /// </summary>
        public static readonly Guid Category = new Guid("d527eb3d-ffad-416c-b611-0ed7ec5ee917");

        /// <summary>
        /// On the first read the backing field is null, so the ?? operator evaluates the assignment
        /// in parentheses, which stores a new key and yields it. Every later read finds the field
        /// set and returns the stored instance without building another.
        /// </summary>
        public static ThemeResourceKey QuickActionEmphasisColorColorKey => _QuickActionEmphasisColorColorKey ?? (_QuickActionEmphasisColorColorKey = new ThemeResourceKey(Category, "QuickActionEmphasisColor", ThemeResourceKeyType.BackgroundColor));
        /// <summary>
        /// Brush partner of the property above. It uses the same category and the same name
        /// "QuickActionEmphasisColor", but its key type is BackgroundBrush, so a consumer gets a
        /// brush rather than a color for one theme entry.
        /// </summary>
        public static ThemeResourceKey QuickActionEmphasisColorBrushKey => _QuickActionEmphasisColorBrushKey ?? (_QuickActionEmphasisColorBrushKey = new ThemeResourceKey(Category, "QuickActionEmphasisColor", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// Both backing fields start null and are written only by their own property's assignment.
        /// Each therefore holds either null or the one cached key.
        /// </summary>
        private static ThemeResourceKey _QuickActionEmphasisColorColorKey;
        private static ThemeResourceKey _QuickActionEmphasisColorBrushKey;

        /// <summary>
        /// MainTextForeground uses the BackgroundColor and BackgroundBrush key types, like every
        /// other pair in this file. The name picks the theme entry, and the key type picks the
        /// background slot of that entry in color or brush form.
        /// </summary>
        public static ThemeResourceKey MainTextForegroundColorKey => _MainTextForegroundColorKey ?? (_MainTextForegroundColorKey = new ThemeResourceKey(Category, "MainTextForeground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey MainTextForegroundBrushKey => _MainTextForegroundBrushKey ?? (_MainTextForegroundBrushKey = new ThemeResourceKey(Category, "MainTextForeground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _MainTextForegroundColorKey;
        private static ThemeResourceKey _MainTextForegroundBrushKey;

        /// <summary>
        /// The two keys of a pair are built independently. Reading only
        /// ExpressionLabelForegroundColorKey fills only its own field and leaves the brush field
        /// null.
        /// </summary>
        public static ThemeResourceKey ExpressionLabelForegroundColorKey => _ExpressionLabelForegroundColorKey ?? (_ExpressionLabelForegroundColorKey = new ThemeResourceKey(Category, "ExpressionLabelForeground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ExpressionLabelForegroundBrushKey => _ExpressionLabelForegroundBrushKey ?? (_ExpressionLabelForegroundBrushKey = new ThemeResourceKey(Category, "ExpressionLabelForeground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ExpressionLabelForegroundColorKey;
        private static ThemeResourceKey _ExpressionLabelForegroundBrushKey;

        /// <summary>
        /// The resource name string reads "RecursionHudForground", and the property names are built
        /// from that same text. The string argument is what must agree with the theme entry.
        /// </summary>
        public static ThemeResourceKey RecursionHudForgroundColorKey => _RecursionHudForgroundColorKey ?? (_RecursionHudForgroundColorKey = new ThemeResourceKey(Category, "RecursionHudForground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey RecursionHudForgroundBrushKey => _RecursionHudForgroundBrushKey ?? (_RecursionHudForgroundBrushKey = new ThemeResourceKey(Category, "RecursionHudForground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _RecursionHudForgroundColorKey;
        private static ThemeResourceKey _RecursionHudForgroundBrushKey;

        /// <summary>
        /// TextHasDifferenceForeground and UnknownDifferenceTextForeground, below, are distinct
        /// names in one category. Each has its own pair of fields and keys, and the two pairs share
        /// no instance.
        /// </summary>
        public static ThemeResourceKey TextHasDifferenceForegroundColorKey => _TextHasDifferenceForegroundColorKey ?? (_TextHasDifferenceForegroundColorKey = new ThemeResourceKey(Category, "TextHasDifferenceForeground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey TextHasDifferenceForegroundBrushKey => _TextHasDifferenceForegroundBrushKey ?? (_TextHasDifferenceForegroundBrushKey = new ThemeResourceKey(Category, "TextHasDifferenceForeground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TextHasDifferenceForegroundColorKey;
        private static ThemeResourceKey _TextHasDifferenceForegroundBrushKey;

        public static ThemeResourceKey UnknownDifferenceTextForegroundColorKey => _UnknownDifferenceTextForegroundColorKey ?? (_UnknownDifferenceTextForegroundColorKey = new ThemeResourceKey(Category, "UnknownDifferenceTextForeground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey UnknownDifferenceTextForegroundBrushKey => _UnknownDifferenceTextForegroundBrushKey ?? (_UnknownDifferenceTextForegroundBrushKey = new ThemeResourceKey(Category, "UnknownDifferenceTextForeground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _UnknownDifferenceTextForegroundColorKey;
        private static ThemeResourceKey _UnknownDifferenceTextForegroundBrushKey;

        /// <summary>
        /// This name already ends in Brush, and the ColorKey and BrushKey suffixes are appended to
        /// it. The brush form is therefore HighlightedCodeTextBrushBrushKey, while the color form
        /// of the same entry is HighlightedCodeTextBrushColorKey.
        /// </summary>
        public static ThemeResourceKey HighlightedCodeTextBrushColorKey => _HighlightedCodeTextBrushColorKey ?? (_HighlightedCodeTextBrushColorKey = new ThemeResourceKey(Category, "HighlightedCodeTextBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey HighlightedCodeTextBrushBrushKey => _HighlightedCodeTextBrushBrushKey ?? (_HighlightedCodeTextBrushBrushKey = new ThemeResourceKey(Category, "HighlightedCodeTextBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _HighlightedCodeTextBrushColorKey;
        private static ThemeResourceKey _HighlightedCodeTextBrushBrushKey;

        /// <summary>
        /// HighlightTextBlockBrush is a separate name from HighlightedCodeTextBrush above. Swapping
        /// these similar properties in a consumer would select a different theme entry without any
        /// error.
        /// </summary>
        public static ThemeResourceKey HighlightTextBlockBrushColorKey => _HighlightTextBlockBrushColorKey ?? (_HighlightTextBlockBrushColorKey = new ThemeResourceKey(Category, "HighlightTextBlockBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey HighlightTextBlockBrushBrushKey => _HighlightTextBlockBrushBrushKey ?? (_HighlightTextBlockBrushBrushKey = new ThemeResourceKey(Category, "HighlightTextBlockBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _HighlightTextBlockBrushColorKey;
        private static ThemeResourceKey _HighlightTextBlockBrushBrushKey;

        /// <summary>
        /// Follows the same Brush-suffixed naming as the pairs above, so
        /// NotificationUserControlBorderBrushBrushKey is the brush form and
        /// NotificationUserControlBorderBrushColorKey is the color form.
        /// </summary>
        public static ThemeResourceKey NotificationUserControlBorderBrushColorKey => _NotificationUserControlBorderBrushColorKey ?? (_NotificationUserControlBorderBrushColorKey = new ThemeResourceKey(Category, "NotificationUserControlBorderBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey NotificationUserControlBorderBrushBrushKey => _NotificationUserControlBorderBrushBrushKey ?? (_NotificationUserControlBorderBrushBrushKey = new ThemeResourceKey(Category, "NotificationUserControlBorderBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _NotificationUserControlBorderBrushColorKey;
        private static ThemeResourceKey _NotificationUserControlBorderBrushBrushKey;

        /// <summary>
        /// TextBlockWithCodeEditingModeBackground is one name in the same category, read through
        /// the same lazy pattern as every entry here.
        /// </summary>
        public static ThemeResourceKey TextBlockWithCodeEditingModeBackgroundColorKey => _TextBlockWithCodeEditingModeBackgroundColorKey ?? (_TextBlockWithCodeEditingModeBackgroundColorKey = new ThemeResourceKey(Category, "TextBlockWithCodeEditingModeBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey TextBlockWithCodeEditingModeBackgroundBrushKey => _TextBlockWithCodeEditingModeBackgroundBrushKey ?? (_TextBlockWithCodeEditingModeBackgroundBrushKey = new ThemeResourceKey(Category, "TextBlockWithCodeEditingModeBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TextBlockWithCodeEditingModeBackgroundColorKey;
        private static ThemeResourceKey _TextBlockWithCodeEditingModeBackgroundBrushKey;

        /// <summary>
        /// TextBoxBackground and the next pair's TextBoxBackgroundBrush are two distinct names.
        /// TextBoxBackgroundBrushKey, here, is the brush form of TextBoxBackground.
        /// TextBoxBackgroundBrushColorKey, below, is the color form of the other name.
        /// </summary>
        public static ThemeResourceKey TextBoxBackgroundColorKey => _TextBoxBackgroundColorKey ?? (_TextBoxBackgroundColorKey = new ThemeResourceKey(Category, "TextBoxBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey TextBoxBackgroundBrushKey => _TextBoxBackgroundBrushKey ?? (_TextBoxBackgroundBrushKey = new ThemeResourceKey(Category, "TextBoxBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TextBoxBackgroundColorKey;
        private static ThemeResourceKey _TextBoxBackgroundBrushKey;

        /// <summary>
        /// The brush form of this name is TextBoxBackgroundBrushBrushKey, not
        /// TextBoxBackgroundBrushKey from the pair above, even though both properties return
        /// brush-type keys in the same category.
        /// </summary>
        public static ThemeResourceKey TextBoxBackgroundBrushColorKey => _TextBoxBackgroundBrushColorKey ?? (_TextBoxBackgroundBrushColorKey = new ThemeResourceKey(Category, "TextBoxBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey TextBoxBackgroundBrushBrushKey => _TextBoxBackgroundBrushBrushKey ?? (_TextBoxBackgroundBrushBrushKey = new ThemeResourceKey(Category, "TextBoxBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TextBoxBackgroundBrushColorKey;
        private static ThemeResourceKey _TextBoxBackgroundBrushBrushKey;

        /// <summary>
        /// TextBoxBorderBrush is another Brush-suffixed name, so its properties end in
        /// BrushColorKey and BrushBrushKey.
        /// </summary>
        public static ThemeResourceKey TextBoxBorderBrushColorKey => _TextBoxBorderBrushColorKey ?? (_TextBoxBorderBrushColorKey = new ThemeResourceKey(Category, "TextBoxBorderBrush", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey TextBoxBorderBrushBrushKey => _TextBoxBorderBrushBrushKey ?? (_TextBoxBorderBrushBrushKey = new ThemeResourceKey(Category, "TextBoxBorderBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TextBoxBorderBrushColorKey;
        private static ThemeResourceKey _TextBoxBorderBrushBrushKey;

        /// <summary>
        /// TextEditorBackground and the following TextEditorInnerLine are separate entries. Each
        /// yields a color or a brush depending on which property of its pair is read.
        /// </summary>
        public static ThemeResourceKey TextEditorBackgroundColorKey => _TextEditorBackgroundColorKey ?? (_TextEditorBackgroundColorKey = new ThemeResourceKey(Category, "TextEditorBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey TextEditorBackgroundBrushKey => _TextEditorBackgroundBrushKey ?? (_TextEditorBackgroundBrushKey = new ThemeResourceKey(Category, "TextEditorBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TextEditorBackgroundColorKey;
        private static ThemeResourceKey _TextEditorBackgroundBrushKey;

        /// <summary>
        /// Last pair of this class. Adding an entry takes a new name string, two properties with
        /// the two key types, and two backing fields in this same shape.
        /// </summary>
        public static ThemeResourceKey TextEditorInnerLineColorKey => _TextEditorInnerLineColorKey ?? (_TextEditorInnerLineColorKey = new ThemeResourceKey(Category, "TextEditorInnerLine", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey TextEditorInnerLineBrushKey => _TextEditorInnerLineBrushKey ?? (_TextEditorInnerLineBrushKey = new ThemeResourceKey(Category, "TextEditorInnerLine", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TextEditorInnerLineColorKey;
        private static ThemeResourceKey _TextEditorInnerLineBrushKey;
    }

    /// <summary>
    /// Holds the keys for conditional breakpoint styling under its own Category. Even if a name
    /// string here matched one in ThemeResourcesText, the keys would differ because the Guid
    /// differs. The class has five names and ten key properties, all built lazily as above.
    /// </summary>
    public class ThemeResourcesConditionalBreakPoint
    {
        /// <summary>
        /// Read by each property below when its key is first built. It is independent of
        /// ThemeResourcesText.Category, and the two classes can change their Guids separately.
        /// </summary>
        public static readonly Guid Category = new Guid("f052a5ac-1ba8-4891-8b8a-3fa840596367");

        /// <summary>
        /// The name string is "CondititionalBreakPointErorBorder", spelled as written. The theme
        /// entry in this category must carry the same string for the key to resolve.
        /// </summary>
        public static ThemeResourceKey CondititionalBreakPointErorBorderColorKey => _CondititionalBreakPointErorBorderColorKey ?? (_CondititionalBreakPointErorBorderColorKey = new ThemeResourceKey(Category, "CondititionalBreakPointErorBorder", ThemeResourceKeyType.BackgroundColor));
        /// <summary>
        /// Brush form of the same border entry. It shares the name and category with the color key
        /// above and differs only in the BackgroundBrush key type.
        /// </summary>
        public static ThemeResourceKey CondititionalBreakPointErorBorderBrushKey => _CondititionalBreakPointErorBorderBrushKey ?? (_CondititionalBreakPointErorBorderBrushKey = new ThemeResourceKey(Category, "CondititionalBreakPointErorBorder", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _CondititionalBreakPointErorBorderColorKey;
        private static ThemeResourceKey _CondititionalBreakPointErorBorderBrushKey;

        /// <summary>
        /// The False variant is split into TextBackground and, below, TextBlockBackground. These
        /// are two names, each with its own color and brush key.
        /// </summary>
        public static ThemeResourceKey ConditionalBreakPoint_False_TextBackgroundColorKey => _ConditionalBreakPoint_False_TextBackgroundColorKey ?? (_ConditionalBreakPoint_False_TextBackgroundColorKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_False_TextBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ConditionalBreakPoint_False_TextBackgroundBrushKey => _ConditionalBreakPoint_False_TextBackgroundBrushKey ?? (_ConditionalBreakPoint_False_TextBackgroundBrushKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_False_TextBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ConditionalBreakPoint_False_TextBackgroundColorKey;
        private static ThemeResourceKey _ConditionalBreakPoint_False_TextBackgroundBrushKey;

        /// <summary>
        /// TextBlockBackground is a separate entry from TextBackground above, so the two can
        /// resolve to different values.
        /// </summary>
        public static ThemeResourceKey ConditionalBreakPoint_False_TextBlockBackgroundColorKey => _ConditionalBreakPoint_False_TextBlockBackgroundColorKey ?? (_ConditionalBreakPoint_False_TextBlockBackgroundColorKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_False_TextBlockBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ConditionalBreakPoint_False_TextBlockBackgroundBrushKey => _ConditionalBreakPoint_False_TextBlockBackgroundBrushKey ?? (_ConditionalBreakPoint_False_TextBlockBackgroundBrushKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_False_TextBlockBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ConditionalBreakPoint_False_TextBlockBackgroundColorKey;
        private static ThemeResourceKey _ConditionalBreakPoint_False_TextBlockBackgroundBrushKey;

        /// <summary>
        /// The True variants mirror the False ones above with identical suffixes. A consumer picks
        /// a set by reading the matching property.
        /// </summary>
        public static ThemeResourceKey ConditionalBreakPoint_True_TextBackgroundColorKey => _ConditionalBreakPoint_True_TextBackgroundColorKey ?? (_ConditionalBreakPoint_True_TextBackgroundColorKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_True_TextBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ConditionalBreakPoint_True_TextBackgroundBrushKey => _ConditionalBreakPoint_True_TextBackgroundBrushKey ?? (_ConditionalBreakPoint_True_TextBackgroundBrushKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_True_TextBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ConditionalBreakPoint_True_TextBackgroundColorKey;
        private static ThemeResourceKey _ConditionalBreakPoint_True_TextBackgroundBrushKey;

        /// <summary>
        /// Final pair. Like every key in this file, its field stays null until its property is
        /// first read.
        /// </summary>
        public static ThemeResourceKey ConditionalBreakPoint_True_TextBlockBackgroundColorKey => _ConditionalBreakPoint_True_TextBlockBackgroundColorKey ?? (_ConditionalBreakPoint_True_TextBlockBackgroundColorKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_True_TextBlockBackground", ThemeResourceKeyType.BackgroundColor));
        public static ThemeResourceKey ConditionalBreakPoint_True_TextBlockBackgroundBrushKey => _ConditionalBreakPoint_True_TextBlockBackgroundBrushKey ?? (_ConditionalBreakPoint_True_TextBlockBackgroundBrushKey = new ThemeResourceKey(Category, "ConditionalBreakPoint_True_TextBlockBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ConditionalBreakPoint_True_TextBlockBackgroundColorKey;
        private static ThemeResourceKey _ConditionalBreakPoint_True_TextBlockBackgroundBrushKey;
    }
}
