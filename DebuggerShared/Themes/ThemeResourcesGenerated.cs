/*
 * Supplies Visual Studio theme resource keys for four groups of debugger UI elements, and each
 * group is a class tagged with its own category Guid. Every public key property builds a
 * ThemeResourceKey from that Guid, a resource name and a key type on its first read. It caches the
 * key in a matching private static field, so later reads return the same instance. Each resource
 * name appears in exactly two keys, one of type BackgroundColor and one of type BackgroundBrush,
 * so a consumer can ask for either a Color or a Brush for the same themed entry. The classes hold
 * no other state and need no setup call before use.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    #region Theme Resource Keys
    /// <summary>
    /// Class defining the identifiable theme resources.
    /// </summary>
	public class ThemeResourcesTrace
	{
        /// <summary>
        /// Backing field for the key below; it stays null until the property is first read and then
        /// keeps the created key for as long as the type stays loaded.
        /// </summary>
        private static ThemeResourceKey _TracePointEditSectionBorderBackgroundColorKey;

		/// <summary>
		/// The `??` returns the cached field when it is non-null. Otherwise the parenthesised
		/// assignment both stores the new key and yields it as the result. Example: the first read
		/// finds null and constructs a key from Category, "TracePointEditSectionBorderBackground"
		/// and BackgroundColor, then stores it. A second read returns that stored object without
		/// constructing another.
		/// </summary>
		public static ThemeResourceKey TracePointEditSectionBorderBackgroundColorKey
            => _TracePointEditSectionBorderBackgroundColorKey ?? (_TracePointEditSectionBorderBackgroundColorKey = new ThemeResourceKey(Category, "TracePointEditSectionBorderBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _TracePointEditSectionBorderBackgroundBrushKey;

		/// <summary>
		/// Uses the same resource name as the color key above but the BackgroundBrush type, so the
		/// two keys differ only in type and point at the Color and Brush forms of one theme entry.
		/// </summary>
		public static ThemeResourceKey TracePointEditSectionBorderBackgroundBrushKey
            => _TracePointEditSectionBorderBackgroundBrushKey ?? (_TracePointEditSectionBorderBackgroundBrushKey = new ThemeResourceKey(Category, "TracePointEditSectionBorderBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TracePointMainBorderBrushColorKey;

		/// <summary>
		/// Property names are formed as the resource name plus Color or Brush plus Key, even when
		/// the resource name already ends in Brush. That is why this entry yields
		/// MainBorderBrushColorKey here and MainBorderBrushBrushKey below.
		/// </summary>
		public static ThemeResourceKey TracePointMainBorderBrushColorKey
            => _TracePointMainBorderBrushColorKey ?? (_TracePointMainBorderBrushColorKey = new ThemeResourceKey(Category, "TracePointMainBorderBrush", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _TracePointMainBorderBrushBrushKey;

		/// <summary>
		/// The Brush counterpart of the key above. Both getters pass the identical string
		/// "TracePointMainBorderBrush", and keeping the two strings in step is what pairs them.
		/// </summary>
		public static ThemeResourceKey TracePointMainBorderBrushBrushKey
            => _TracePointMainBorderBrushBrushKey ?? (_TracePointMainBorderBrushBrushKey = new ThemeResourceKey(Category, "TracePointMainBorderBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Groups every key in this class. A key is identified by category, name and type together,
        /// so changing this Guid moves all Trace keys to a different category while leaving their
        /// names untouched. It is assigned by the class's static initialization, which runs before
        /// any static field is first accessed, so the getters above read the assigned value.
        /// </summary>
        public static readonly Guid Category = new Guid("b1f96bf1-0273-4e4e-b0fe-50a7ba006976");
	}
    /// <summary>
    /// Class defining the identifiable theme resources.
    /// </summary>
	public class ThemeResourcesButtons
	{
        /// <summary>
        /// Each private field serves exactly one public getter. Adding a key needs a new field with
        /// a distinct name, because a getter that reused another's field would return whichever key
        /// that field cached first.
        /// </summary>
        private static ThemeResourceKey _PostExceptionButtonBackgroundColorKey;

		public static ThemeResourceKey PostExceptionButtonBackgroundColorKey
            => _PostExceptionButtonBackgroundColorKey ?? (_PostExceptionButtonBackgroundColorKey = new ThemeResourceKey(Category, "PostExceptionButtonBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _PostExceptionButtonBackgroundBrushKey;

		public static ThemeResourceKey PostExceptionButtonBackgroundBrushKey
            => _PostExceptionButtonBackgroundBrushKey ?? (_PostExceptionButtonBackgroundBrushKey = new ThemeResourceKey(Category, "PostExceptionButtonBackground", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// Load, Refresh and Forsee background entries follow the same Color/Brush pair pattern.
        /// Only the name string and the field differ between pairs.
        /// </summary>
        private static ThemeResourceKey _LoadButtonBackgroundColorKey;

		public static ThemeResourceKey LoadButtonBackgroundColorKey
            => _LoadButtonBackgroundColorKey ?? (_LoadButtonBackgroundColorKey = new ThemeResourceKey(Category, "LoadButtonBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _LoadButtonBackgroundBrushKey;

		public static ThemeResourceKey LoadButtonBackgroundBrushKey
            => _LoadButtonBackgroundBrushKey ?? (_LoadButtonBackgroundBrushKey = new ThemeResourceKey(Category, "LoadButtonBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _RefreshButtonBackgroundColorKey;

		public static ThemeResourceKey RefreshButtonBackgroundColorKey
            => _RefreshButtonBackgroundColorKey ?? (_RefreshButtonBackgroundColorKey = new ThemeResourceKey(Category, "RefreshButtonBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _RefreshButtonBackgroundBrushKey;

		public static ThemeResourceKey RefreshButtonBackgroundBrushKey
            => _RefreshButtonBackgroundBrushKey ?? (_RefreshButtonBackgroundBrushKey = new ThemeResourceKey(Category, "RefreshButtonBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ForseeButtonBackgroundColorKey;

		public static ThemeResourceKey ForseeButtonBackgroundColorKey
            => _ForseeButtonBackgroundColorKey ?? (_ForseeButtonBackgroundColorKey = new ThemeResourceKey(Category, "ForseeButtonBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _ForseeButtonBackgroundBrushKey;

		public static ThemeResourceKey ForseeButtonBackgroundBrushKey
            => _ForseeButtonBackgroundBrushKey ?? (_ForseeButtonBackgroundBrushKey = new ThemeResourceKey(Category, "ForseeButtonBackground", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// Mouse-over and pressed states are separate resource names with their own key pairs
        /// rather than variants derived from the base Forsee entry. Each state is therefore looked
        /// up on its own, and this code provides no fallback from one state to another.
        /// </summary>
        private static ThemeResourceKey _ForseeButtonBackgroundMouseOverColorKey;

		public static ThemeResourceKey ForseeButtonBackgroundMouseOverColorKey
            => _ForseeButtonBackgroundMouseOverColorKey ?? (_ForseeButtonBackgroundMouseOverColorKey = new ThemeResourceKey(Category, "ForseeButtonBackgroundMouseOver", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _ForseeButtonBackgroundMouseOverBrushKey;

		public static ThemeResourceKey ForseeButtonBackgroundMouseOverBrushKey
            => _ForseeButtonBackgroundMouseOverBrushKey ?? (_ForseeButtonBackgroundMouseOverBrushKey = new ThemeResourceKey(Category, "ForseeButtonBackgroundMouseOver", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ForseeButtonBackgroundPressedColorKey;

		public static ThemeResourceKey ForseeButtonBackgroundPressedColorKey
            => _ForseeButtonBackgroundPressedColorKey ?? (_ForseeButtonBackgroundPressedColorKey = new ThemeResourceKey(Category, "ForseeButtonBackgroundPressed", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _ForseeButtonBackgroundPressedBrushKey;

		public static ThemeResourceKey ForseeButtonBackgroundPressedBrushKey
            => _ForseeButtonBackgroundPressedBrushKey ?? (_ForseeButtonBackgroundPressedBrushKey = new ThemeResourceKey(Category, "ForseeButtonBackgroundPressed", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ButtonDisabledBackgroundColorKey;

		public static ThemeResourceKey ButtonDisabledBackgroundColorKey
            => _ButtonDisabledBackgroundColorKey ?? (_ButtonDisabledBackgroundColorKey = new ThemeResourceKey(Category, "ButtonDisabledBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _ButtonDisabledBackgroundBrushKey;

		public static ThemeResourceKey ButtonDisabledBackgroundBrushKey
            => _ButtonDisabledBackgroundBrushKey ?? (_ButtonDisabledBackgroundBrushKey = new ThemeResourceKey(Category, "ButtonDisabledBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ButtonDisabledBorderColorKey;

		/// <summary>
		/// Border and foreground entries in this class are still created with the BackgroundColor
		/// and BackgroundBrush types, like every key in the file. The type is part of the key's
		/// identity, so a key with this category and name but a foreground type would be a
		/// different key.
		/// </summary>
		public static ThemeResourceKey ButtonDisabledBorderColorKey
            => _ButtonDisabledBorderColorKey ?? (_ButtonDisabledBorderColorKey = new ThemeResourceKey(Category, "ButtonDisabledBorder", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _ButtonDisabledBorderBrushKey;

		public static ThemeResourceKey ButtonDisabledBorderBrushKey
            => _ButtonDisabledBorderBrushKey ?? (_ButtonDisabledBorderBrushKey = new ThemeResourceKey(Category, "ButtonDisabledBorder", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ButtonDisabledForegroundColorKey;

		public static ThemeResourceKey ButtonDisabledForegroundColorKey
            => _ButtonDisabledForegroundColorKey ?? (_ButtonDisabledForegroundColorKey = new ThemeResourceKey(Category, "ButtonDisabledForeground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _ButtonDisabledForegroundBrushKey;

		public static ThemeResourceKey ButtonDisabledForegroundBrushKey
            => _ButtonDisabledForegroundBrushKey ?? (_ButtonDisabledForegroundBrushKey = new ThemeResourceKey(Category, "ButtonDisabledForeground", ThemeResourceKeyType.BackgroundBrush));
        /// <summary>
        /// The close-button hover and base entries, and the flat-button entries that follow, are
        /// independent names. Pairing a hover state with a base state happens wherever the keys are
        /// used, not here.
        /// </summary>
        private static ThemeResourceKey _CloseButtonBorderHoverColorKey;

		public static ThemeResourceKey CloseButtonBorderHoverColorKey
            => _CloseButtonBorderHoverColorKey ?? (_CloseButtonBorderHoverColorKey = new ThemeResourceKey(Category, "CloseButtonBorderHover", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _CloseButtonBorderHoverBrushKey;

		public static ThemeResourceKey CloseButtonBorderHoverBrushKey
            => _CloseButtonBorderHoverBrushKey ?? (_CloseButtonBorderHoverBrushKey = new ThemeResourceKey(Category, "CloseButtonBorderHover", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _CloseButtonBrushColorKey;

		public static ThemeResourceKey CloseButtonBrushColorKey
            => _CloseButtonBrushColorKey ?? (_CloseButtonBrushColorKey = new ThemeResourceKey(Category, "CloseButtonBrush", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _CloseButtonBrushBrushKey;

		public static ThemeResourceKey CloseButtonBrushBrushKey
            => _CloseButtonBrushBrushKey ?? (_CloseButtonBrushBrushKey = new ThemeResourceKey(Category, "CloseButtonBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _FlatButtonBackgroundColorKey;

		public static ThemeResourceKey FlatButtonBackgroundColorKey
            => _FlatButtonBackgroundColorKey ?? (_FlatButtonBackgroundColorKey = new ThemeResourceKey(Category, "FlatButtonBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _FlatButtonBackgroundBrushKey;

		public static ThemeResourceKey FlatButtonBackgroundBrushKey
            => _FlatButtonBackgroundBrushKey ?? (_FlatButtonBackgroundBrushKey = new ThemeResourceKey(Category, "FlatButtonBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _FlatButtonBackgroundMouseOverColorKey;

		public static ThemeResourceKey FlatButtonBackgroundMouseOverColorKey
            => _FlatButtonBackgroundMouseOverColorKey ?? (_FlatButtonBackgroundMouseOverColorKey = new ThemeResourceKey(Category, "FlatButtonBackgroundMouseOver", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _FlatButtonBackgroundMouseOverBrushKey;

		public static ThemeResourceKey FlatButtonBackgroundMouseOverBrushKey
            => _FlatButtonBackgroundMouseOverBrushKey ?? (_FlatButtonBackgroundMouseOverBrushKey = new ThemeResourceKey(Category, "FlatButtonBackgroundMouseOver", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _FlatButtonBorderBrushColorKey;

		public static ThemeResourceKey FlatButtonBorderBrushColorKey
            => _FlatButtonBorderBrushColorKey ?? (_FlatButtonBorderBrushColorKey = new ThemeResourceKey(Category, "FlatButtonBorderBrush", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _FlatButtonBorderBrushBrushKey;

		public static ThemeResourceKey FlatButtonBorderBrushBrushKey
            => _FlatButtonBorderBrushBrushKey ?? (_FlatButtonBorderBrushBrushKey = new ThemeResourceKey(Category, "FlatButtonBorderBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _WindowButtonBackgroundColorKey;

		public static ThemeResourceKey WindowButtonBackgroundColorKey
            => _WindowButtonBackgroundColorKey ?? (_WindowButtonBackgroundColorKey = new ThemeResourceKey(Category, "WindowButtonBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _WindowButtonBackgroundBrushKey;

		public static ThemeResourceKey WindowButtonBackgroundBrushKey
            => _WindowButtonBackgroundBrushKey ?? (_WindowButtonBackgroundBrushKey = new ThemeResourceKey(Category, "WindowButtonBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _ExceptionButtonBackground_PressedColorKey;

		/// <summary>
		/// The underscore in "ExceptionButtonBackground_Pressed" is kept verbatim in both the
		/// property name and the resource string, because the string must match the theme entry's
		/// name exactly.
		/// </summary>
		public static ThemeResourceKey ExceptionButtonBackground_PressedColorKey
            => _ExceptionButtonBackground_PressedColorKey ?? (_ExceptionButtonBackground_PressedColorKey = new ThemeResourceKey(Category, "ExceptionButtonBackground_Pressed", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _ExceptionButtonBackground_PressedBrushKey;

		public static ThemeResourceKey ExceptionButtonBackground_PressedBrushKey
            => _ExceptionButtonBackground_PressedBrushKey ?? (_ExceptionButtonBackground_PressedBrushKey = new ThemeResourceKey(Category, "ExceptionButtonBackground_Pressed", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _UpDownButtonBackgroundColorKey;

		/// <summary>
		/// The last pair in this class follows the same lazy pattern. The order of properties
		/// within the class has no effect, since each getter depends only on its own field and
		/// Category.
		/// </summary>
		public static ThemeResourceKey UpDownButtonBackgroundColorKey
            => _UpDownButtonBackgroundColorKey ?? (_UpDownButtonBackgroundColorKey = new ThemeResourceKey(Category, "UpDownButtonBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _UpDownButtonBackgroundBrushKey;

		public static ThemeResourceKey UpDownButtonBackgroundBrushKey
            => _UpDownButtonBackgroundBrushKey ?? (_UpDownButtonBackgroundBrushKey = new ThemeResourceKey(Category, "UpDownButtonBackground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// This Guid is distinct from the other three classes' categories. A name such as
        /// "ButtonDisabledBackground" is therefore scoped to this class, and the same string under
        /// another category would form a separate key.
        /// </summary>
        public static readonly Guid Category = new Guid("29ef9c07-29d1-4bab-b99f-e889298e7790");
	}
    /// <summary>
    /// Class defining the identifiable theme resources.
    /// </summary>
	public class ThemeResourcesSimplify
	{
        /// <summary>
        /// Holds the keys for the Simplify group under its own category. Like every class here, it
        /// exposes only static members, so callers read keys through the class name without
        /// creating an instance.
        /// </summary>
        private static ThemeResourceKey _SimplifyNumbersForegroundColorKey;

		public static ThemeResourceKey SimplifyNumbersForegroundColorKey
            => _SimplifyNumbersForegroundColorKey ?? (_SimplifyNumbersForegroundColorKey = new ThemeResourceKey(Category, "SimplifyNumbersForeground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _SimplifyNumbersForegroundBrushKey;

		public static ThemeResourceKey SimplifyNumbersForegroundBrushKey
            => _SimplifyNumbersForegroundBrushKey ?? (_SimplifyNumbersForegroundBrushKey = new ThemeResourceKey(Category, "SimplifyNumbersForeground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _SimplifyActiveHighlightBackgroundBrushColorKey;

		/// <summary>
		/// Another resource name that ends in Brush, which produces the BrushColorKey and
		/// BrushBrushKey property pair. The doubled suffix comes from the naming rule, not from a
		/// different key type.
		/// </summary>
		public static ThemeResourceKey SimplifyActiveHighlightBackgroundBrushColorKey
            => _SimplifyActiveHighlightBackgroundBrushColorKey ?? (_SimplifyActiveHighlightBackgroundBrushColorKey = new ThemeResourceKey(Category, "SimplifyActiveHighlightBackgroundBrush", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _SimplifyActiveHighlightBackgroundBrushBrushKey;

		public static ThemeResourceKey SimplifyActiveHighlightBackgroundBrushBrushKey
            => _SimplifyActiveHighlightBackgroundBrushBrushKey ?? (_SimplifyActiveHighlightBackgroundBrushBrushKey = new ThemeResourceKey(Category, "SimplifyActiveHighlightBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _SimplifyButtonBackgroundHoverColorKey;

		/// <summary>
		/// The hover background is its own name here as well, separate from any base Simplify
		/// button entry, so each is themed and looked up independently.
		/// </summary>
		public static ThemeResourceKey SimplifyButtonBackgroundHoverColorKey
            => _SimplifyButtonBackgroundHoverColorKey ?? (_SimplifyButtonBackgroundHoverColorKey = new ThemeResourceKey(Category, "SimplifyButtonBackgroundHover", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _SimplifyButtonBackgroundHoverBrushKey;

		public static ThemeResourceKey SimplifyButtonBackgroundHoverBrushKey
            => _SimplifyButtonBackgroundHoverBrushKey ?? (_SimplifyButtonBackgroundHoverBrushKey = new ThemeResourceKey(Category, "SimplifyButtonBackgroundHover", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Category for the Simplify keys, set during static initialization before any getter in
        /// this class first touches a field.
        /// </summary>
        public static readonly Guid Category = new Guid("6578fb8e-a56d-423b-bb4e-35f881a75393");
	}
    /// <summary>
    /// Class defining the identifiable theme resources.
    /// </summary>
	public class ThemeResourcesVisualTree
	{
        private static ThemeResourceKey _TreeNodeSelected_LastItemColorKey;

		/// <summary>
		/// The resource string keeps the underscore in "TreeNodeSelected_LastItem" exactly, and the
		/// property name mirrors it with Color or Brush and Key appended.
		/// </summary>
		public static ThemeResourceKey TreeNodeSelected_LastItemColorKey
            => _TreeNodeSelected_LastItemColorKey ?? (_TreeNodeSelected_LastItemColorKey = new ThemeResourceKey(Category, "TreeNodeSelected_LastItem", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _TreeNodeSelected_LastItemBrushKey;

		public static ThemeResourceKey TreeNodeSelected_LastItemBrushKey
            => _TreeNodeSelected_LastItemBrushKey ?? (_TreeNodeSelected_LastItemBrushKey = new ThemeResourceKey(Category, "TreeNodeSelected_LastItem", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _LastChildBackgroundColorKey;

		/// <summary>
		/// The last-child background and the tree-node background below are distinct entries, each
		/// with its own cached Color and Brush keys.
		/// </summary>
		public static ThemeResourceKey LastChildBackgroundColorKey
            => _LastChildBackgroundColorKey ?? (_LastChildBackgroundColorKey = new ThemeResourceKey(Category, "LastChildBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _LastChildBackgroundBrushKey;

		public static ThemeResourceKey LastChildBackgroundBrushKey
            => _LastChildBackgroundBrushKey ?? (_LastChildBackgroundBrushKey = new ThemeResourceKey(Category, "LastChildBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TreeNodeBackgroundColorKey;

		public static ThemeResourceKey TreeNodeBackgroundColorKey
            => _TreeNodeBackgroundColorKey ?? (_TreeNodeBackgroundColorKey = new ThemeResourceKey(Category, "TreeNodeBackground", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _TreeNodeBackgroundBrushKey;

		public static ThemeResourceKey TreeNodeBackgroundBrushKey
            => _TreeNodeBackgroundBrushKey ?? (_TreeNodeBackgroundBrushKey = new ThemeResourceKey(Category, "TreeNodeBackground", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TreeNodeBorderFalseColorKey;

		/// <summary>
		/// "TreeNodeBorderFalse" and "TreeNodeBorderTrue" are two unrelated names as far as this
		/// code goes. Each gets its own key pair, and nothing here chooses between them, so
		/// selecting one is left to the consumer.
		/// </summary>
		public static ThemeResourceKey TreeNodeBorderFalseColorKey
            => _TreeNodeBorderFalseColorKey ?? (_TreeNodeBorderFalseColorKey = new ThemeResourceKey(Category, "TreeNodeBorderFalse", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _TreeNodeBorderFalseBrushKey;

		public static ThemeResourceKey TreeNodeBorderFalseBrushKey
            => _TreeNodeBorderFalseBrushKey ?? (_TreeNodeBorderFalseBrushKey = new ThemeResourceKey(Category, "TreeNodeBorderFalse", ThemeResourceKeyType.BackgroundBrush));
        private static ThemeResourceKey _TreeNodeBorderTrueColorKey;

		/// <summary>
		/// Counterpart of the False entry above. It has the same Color/Brush pairing and its own
		/// private field, so reading one key never creates the other.
		/// </summary>
		public static ThemeResourceKey TreeNodeBorderTrueColorKey
            => _TreeNodeBorderTrueColorKey ?? (_TreeNodeBorderTrueColorKey = new ThemeResourceKey(Category, "TreeNodeBorderTrue", ThemeResourceKeyType.BackgroundColor));
        private static ThemeResourceKey _TreeNodeBorderTrueBrushKey;

		public static ThemeResourceKey TreeNodeBorderTrueBrushKey
            => _TreeNodeBorderTrueBrushKey ?? (_TreeNodeBorderTrueBrushKey = new ThemeResourceKey(Category, "TreeNodeBorderTrue", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Category for the visual-tree keys. Because it differs from the other classes' Guids,
        /// tree entries cannot collide with the button, trace or Simplify entries even if a name
        /// were repeated.
        /// </summary>
        public static readonly Guid Category = new Guid("b66cdf66-e2ab-4d60-a1dd-1f07b1c9e0da");
	}
	#endregion

   
}
