using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    /// <summary>
    /// This class collects all of the theme resources
    /// </summary>
    public class ThemeResourcesGeneral
    {
        /// <summary>
        /// The category of all the theme resources
        /// </summary>
        public static readonly Guid Category = new Guid(0xd124cf70, 0x78de, 0x401a, 0xb9, 0xb4, 0x11, 0xef, 0x0b, 0x62, 0x74, 0xf1);

        // The actual keys will be initialized on the first access of the preperties to avoid loading all VS Package DLLs on package initialization
        private static ThemeResourceKey _DeviderMainColorKey;
        private static ThemeResourceKey _DeviderMainBrushKey;
        private static ThemeResourceKey _ComboBoxItemMouseOverColorKey;
        private static ThemeResourceKey _ComboBoxItemMouseOverBrushKey;
        private static ThemeResourceKey _InnerBorderBackgroundBrushColorKey;
        private static ThemeResourceKey _InnerBorderBackgroundBrushBrushKey;
        private static ThemeResourceKey _OuterBorderBackgroundBrushColorKey;
        private static ThemeResourceKey _OuterBorderBackgroundBrushBrushKey;
        private static ThemeResourceKey _MainWindowBackgroundColorKey;
        private static ThemeResourceKey _MainWindowBackgroundBrushKey;
        private static ThemeResourceKey _ExpressionLabelBackgroundColorKey;
        private static ThemeResourceKey _ExpressionLabelBackgroundBrushKey;
        private static ThemeResourceKey _StarredEmphasizedValueForegroundColorKey;
        private static ThemeResourceKey _StarredEmphasizedValueForegroundBrushKey;
        private static ThemeResourceKey _StarredValueForegroundColorKey;
        private static ThemeResourceKey _StarredValueForegroundBrushKey;
        private static ThemeResourceKey _StarredWithObjectIDValueForegroundColorKey;
        private static ThemeResourceKey _StarredWithObjectIDValueForegroundBrushKey;
        private static ThemeResourceKey _BrushStarsCurlyBraceColorKey;
        private static ThemeResourceKey _BrushStarsCurlyBraceBrushKey;
        private static ThemeResourceKey _DropShadowMainBackgroundColorKey;
        private static ThemeResourceKey _DropShadowMainBackgroundBrushKey;
        private static ThemeResourceKey _ExceptionTypeForegroundColorKey;
        private static ThemeResourceKey _ExceptionTypeForegroundBrushKey;
        private static ThemeResourceKey _GreenTrueBrushColorKey;
        private static ThemeResourceKey _GreenTrueBrushBrushKey;
        private static ThemeResourceKey _ToolWindowOuterBackgroundColorKey;
        private static ThemeResourceKey _ToolWindowOuterBackgroundBrushKey;
        private static ThemeResourceKey _OuterBorderBrushColorKey;
        private static ThemeResourceKey _OuterBorderBrushBrushKey;
        private static ThemeResourceKey _RedFalseBrushColorKey;
        private static ThemeResourceKey _RedFalseBrushBrushKey;
        private static ThemeResourceKey _SeparatorBackgroundColorKey;
        private static ThemeResourceKey _SeparatorBackgroundBrushKey;
        private static ThemeResourceKey _UserControlBorderBackgroundColorKey;
        private static ThemeResourceKey _UserControlBorderBackgroundBrushKey;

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
        /// Gets a Theme Resource key that references the "ComboBoxItemMouseOver" resource.
        /// </summary>
        public static ThemeResourceKey ComboBoxItemMouseOverColorKey
        {
            get { return _ComboBoxItemMouseOverColorKey ?? (_ComboBoxItemMouseOverColorKey = new ThemeResourceKey(Category, "ComboBoxItemMouseOver", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "ComboBoxItemMouseOver" resource.
        /// </summary>
        public static ThemeResourceKey ComboBoxItemMouseOverBrushKey
        {
            get { return _ComboBoxItemMouseOverBrushKey ?? (_ComboBoxItemMouseOverBrushKey = new ThemeResourceKey(Category, "ComboBoxItemMouseOver", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "InnerBorderBackgroundBrush" resource.
        /// </summary>
        public static ThemeResourceKey InnerBorderBackgroundBrushColorKey
        {
            get { return _InnerBorderBackgroundBrushColorKey ?? (_InnerBorderBackgroundBrushColorKey = new ThemeResourceKey(Category, "InnerBorderBackgroundBrush", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "InnerBorderBackgroundBrush" resource.
        /// </summary>
        public static ThemeResourceKey InnerBorderBackgroundBrushBrushKey
        {
            get { return _InnerBorderBackgroundBrushBrushKey ?? (_InnerBorderBackgroundBrushBrushKey = new ThemeResourceKey(Category, "InnerBorderBackgroundBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "OuterBorderBackgroundBrush" resource.
        /// </summary>
        public static ThemeResourceKey OuterBorderBackgroundBrushColorKey
        {
            get { return _OuterBorderBackgroundBrushColorKey ?? (_OuterBorderBackgroundBrushColorKey = new ThemeResourceKey(Category, "OuterBorderBackgroundBrush", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "OuterBorderBackgroundBrush" resource.
        /// </summary>
        public static ThemeResourceKey OuterBorderBackgroundBrushBrushKey
        {
            get { return _OuterBorderBackgroundBrushBrushKey ?? (_OuterBorderBackgroundBrushBrushKey = new ThemeResourceKey(Category, "OuterBorderBackgroundBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "MainWindowBackground" resource.
        /// </summary>
        public static ThemeResourceKey MainWindowBackgroundColorKey
        {
            get { return _MainWindowBackgroundColorKey ?? (_MainWindowBackgroundColorKey = new ThemeResourceKey(Category, "MainWindowBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "MainWindowBackground" resource.
        /// </summary>
        public static ThemeResourceKey MainWindowBackgroundBrushKey
        {
            get { return _MainWindowBackgroundBrushKey ?? (_MainWindowBackgroundBrushKey = new ThemeResourceKey(Category, "MainWindowBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "ExpressionLabelBackground" resource.
        /// </summary>
        public static ThemeResourceKey ExpressionLabelBackgroundColorKey
        {
            get { return _ExpressionLabelBackgroundColorKey ?? (_ExpressionLabelBackgroundColorKey = new ThemeResourceKey(Category, "ExpressionLabelBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "ExpressionLabelBackground" resource.
        /// </summary>
        public static ThemeResourceKey ExpressionLabelBackgroundBrushKey
        {
            get { return _ExpressionLabelBackgroundBrushKey ?? (_ExpressionLabelBackgroundBrushKey = new ThemeResourceKey(Category, "ExpressionLabelBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "StarredEmphasizedValueForeground" resource.
        /// </summary>
        public static ThemeResourceKey StarredEmphasizedValueForegroundColorKey
        {
            get { return _StarredEmphasizedValueForegroundColorKey ?? (_StarredEmphasizedValueForegroundColorKey = new ThemeResourceKey(Category, "StarredEmphasizedValueForeground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "StarredEmphasizedValueForeground" resource.
        /// </summary>
        public static ThemeResourceKey StarredEmphasizedValueForegroundBrushKey
        {
            get { return _StarredEmphasizedValueForegroundBrushKey ?? (_StarredEmphasizedValueForegroundBrushKey = new ThemeResourceKey(Category, "StarredEmphasizedValueForeground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "StarredValueForeground" resource.
        /// </summary>
        public static ThemeResourceKey StarredValueForegroundColorKey
        {
            get { return _StarredValueForegroundColorKey ?? (_StarredValueForegroundColorKey = new ThemeResourceKey(Category, "StarredValueForeground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "StarredValueForeground" resource.
        /// </summary>
        public static ThemeResourceKey StarredValueForegroundBrushKey
        {
            get { return _StarredValueForegroundBrushKey ?? (_StarredValueForegroundBrushKey = new ThemeResourceKey(Category, "StarredValueForeground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "StarredWithObjectIDValueForeground" resource.
        /// </summary>
        public static ThemeResourceKey StarredWithObjectIDValueForegroundColorKey
        {
            get { return _StarredWithObjectIDValueForegroundColorKey ?? (_StarredWithObjectIDValueForegroundColorKey = new ThemeResourceKey(Category, "StarredWithObjectIDValueForeground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "StarredWithObjectIDValueForeground" resource.
        /// </summary>
        public static ThemeResourceKey StarredWithObjectIDValueForegroundBrushKey
        {
            get { return _StarredWithObjectIDValueForegroundBrushKey ?? (_StarredWithObjectIDValueForegroundBrushKey = new ThemeResourceKey(Category, "StarredWithObjectIDValueForeground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "BrushStarsCurlyBrace" resource.
        /// </summary>
        public static ThemeResourceKey BrushStarsCurlyBraceColorKey
        {
            get { return _BrushStarsCurlyBraceColorKey ?? (_BrushStarsCurlyBraceColorKey = new ThemeResourceKey(Category, "BrushStarsCurlyBrace", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "BrushStarsCurlyBrace" resource.
        /// </summary>
        public static ThemeResourceKey BrushStarsCurlyBraceBrushKey
        {
            get { return _BrushStarsCurlyBraceBrushKey ?? (_BrushStarsCurlyBraceBrushKey = new ThemeResourceKey(Category, "BrushStarsCurlyBrace", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "DropShadowMainBackground" resource.
        /// </summary>
        public static ThemeResourceKey DropShadowMainBackgroundColorKey
        {
            get { return _DropShadowMainBackgroundColorKey ?? (_DropShadowMainBackgroundColorKey = new ThemeResourceKey(Category, "DropShadowMainBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "DropShadowMainBackground" resource.
        /// </summary>
        public static ThemeResourceKey DropShadowMainBackgroundBrushKey
        {
            get { return _DropShadowMainBackgroundBrushKey ?? (_DropShadowMainBackgroundBrushKey = new ThemeResourceKey(Category, "DropShadowMainBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "ExceptionTypeForeground" resource.
        /// </summary>
        public static ThemeResourceKey ExceptionTypeForegroundColorKey
        {
            get { return _ExceptionTypeForegroundColorKey ?? (_ExceptionTypeForegroundColorKey = new ThemeResourceKey(Category, "ExceptionTypeForeground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "ExceptionTypeForeground" resource.
        /// </summary>
        public static ThemeResourceKey ExceptionTypeForegroundBrushKey
        {
            get { return _ExceptionTypeForegroundBrushKey ?? (_ExceptionTypeForegroundBrushKey = new ThemeResourceKey(Category, "ExceptionTypeForeground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "GreenTrueBrush" resource.
        /// </summary>
        public static ThemeResourceKey GreenTrueBrushColorKey
        {
            get { return _GreenTrueBrushColorKey ?? (_GreenTrueBrushColorKey = new ThemeResourceKey(Category, "GreenTrueBrush", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "GreenTrueBrush" resource.
        /// </summary>
        public static ThemeResourceKey GreenTrueBrushBrushKey
        {
            get { return _GreenTrueBrushBrushKey ?? (_GreenTrueBrushBrushKey = new ThemeResourceKey(Category, "GreenTrueBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "ToolWindowOuterBackground" resource.
        /// </summary>
        public static ThemeResourceKey ToolWindowOuterBackgroundColorKey
        {
            get { return _ToolWindowOuterBackgroundColorKey ?? (_ToolWindowOuterBackgroundColorKey = new ThemeResourceKey(Category, "ToolWindowOuterBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "ToolWindowOuterBackground" resource.
        /// </summary>
        public static ThemeResourceKey ToolWindowOuterBackgroundBrushKey
        {
            get { return _ToolWindowOuterBackgroundBrushKey ?? (_ToolWindowOuterBackgroundBrushKey = new ThemeResourceKey(Category, "ToolWindowOuterBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "OuterBorderBrush" resource.
        /// </summary>
        public static ThemeResourceKey OuterBorderBrushColorKey
        {
            get { return _OuterBorderBrushColorKey ?? (_OuterBorderBrushColorKey = new ThemeResourceKey(Category, "OuterBorderBrush", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "OuterBorderBrush" resource.
        /// </summary>
        public static ThemeResourceKey OuterBorderBrushBrushKey
        {
            get { return _OuterBorderBrushBrushKey ?? (_OuterBorderBrushBrushKey = new ThemeResourceKey(Category, "OuterBorderBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "RedFalseBrush" resource.
        /// </summary>
        public static ThemeResourceKey RedFalseBrushColorKey
        {
            get { return _RedFalseBrushColorKey ?? (_RedFalseBrushColorKey = new ThemeResourceKey(Category, "RedFalseBrush", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "RedFalseBrush" resource.
        /// </summary>
        public static ThemeResourceKey RedFalseBrushBrushKey
        {
            get { return _RedFalseBrushBrushKey ?? (_RedFalseBrushBrushKey = new ThemeResourceKey(Category, "RedFalseBrush", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "SeparatorBackground" resource.
        /// </summary>
        public static ThemeResourceKey SeparatorBackgroundColorKey
        {
            get { return _SeparatorBackgroundColorKey ?? (_SeparatorBackgroundColorKey = new ThemeResourceKey(Category, "SeparatorBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "SeparatorBackground" resource.
        /// </summary>
        public static ThemeResourceKey SeparatorBackgroundBrushKey
        {
            get { return _SeparatorBackgroundBrushKey ?? (_SeparatorBackgroundBrushKey = new ThemeResourceKey(Category, "SeparatorBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "UserControlBorderBackground" resource.
        /// </summary>
        public static ThemeResourceKey UserControlBorderBackgroundColorKey
        {
            get { return _UserControlBorderBackgroundColorKey ?? (_UserControlBorderBackgroundColorKey = new ThemeResourceKey(Category, "UserControlBorderBackground", ThemeResourceKeyType.BackgroundColor)); }
        }
        /// <summary>
        /// Gets a Theme Resource key that references the "UserControlBorderBackground" resource.
        /// </summary>
        public static ThemeResourceKey UserControlBorderBackgroundBrushKey
        {
            get { return _UserControlBorderBackgroundBrushKey ?? (_UserControlBorderBackgroundBrushKey = new ThemeResourceKey(Category, "UserControlBorderBackground", ThemeResourceKeyType.BackgroundBrush)); }
        }
    }
}
