using System;
using System.Windows;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    public class ThemeResourcesLink
    {
        private static ThemeResourceKey _DiscoverabilityWindowBorderBrushColorKey;
        private static ThemeResourceKey _DiscoverabilityWindowBorderBrushBrushKey;
        private static ThemeResourceKey _LinqAnimationWindowButtonBackgroundColorKey;
        private static ThemeResourceKey _LinqAnimationWindowButtonBackgroundBrushKey;
        private static ThemeResourceKey _LinqAnimationWindowButtonBackgroundHoverColorKey;
        private static ThemeResourceKey _LinqAnimationWindowButtonBackgroundHoverBrushKey;
        private static ThemeResourceKey _BrushTextBlockCustomExpressionForegroundColorKey;
        private static ThemeResourceKey _BrushTextBlockCustomExpressionForegroundBrushKey;
        private static ThemeResourceKey _LinqCountForgroundColorKey;
        private static ThemeResourceKey _LinqCountForgroundBrushKey;
        private static ThemeResourceKey _LineConnectionBrushColorKey;
        private static ThemeResourceKey _LineConnectionBrushBrushKey;
        private static ThemeResourceKey _LinkExpressionPartButtonColorKey;
        private static ThemeResourceKey _LinkExpressionPartButtonBrushKey;
        private static ThemeResourceKey _LinkExpressionPartButtonHoverColorKey;
        private static ThemeResourceKey _LinkExpressionPartButtonHoverBrushKey;
        private static ThemeResourceKey _LinqBreadCrumbButtonBorderBrushColorKey;
        private static ThemeResourceKey _LinqBreadCrumbButtonBorderBrushBrushKey;
        private static ThemeResourceKey _LinqCodeButtonBackgroundBrushColorKey;
        private static ThemeResourceKey _LinqCodeButtonBackgroundBrushBrushKey;
        private static ThemeResourceKey _LinqCountBorderBrushColorKey;
        private static ThemeResourceKey _LinqCountBorderBrushBrushKey;
        private static ThemeResourceKey _LinqExpressionButtonSelectedColorKey;
        private static ThemeResourceKey _LinqExpressionButtonSelectedBrushKey;
        private static ThemeResourceKey _LinqExpressionButtonSelectedHoverColorKey;
        private static ThemeResourceKey _LinqExpressionButtonSelectedHoverBrushKey;
        private static ThemeResourceKey _LinqExpressionCodeButtonBorderColorKey;
        private static ThemeResourceKey _LinqExpressionCodeButtonBorderBrushKey;
        private static ThemeResourceKey _LinqExpressionCodeSelectedForegroundColorKey;
        private static ThemeResourceKey _LinqExpressionCodeSelectedForegroundBrushKey;
        private static ThemeResourceKey _LinqExpressionDirectionBorderColorKey;
        private static ThemeResourceKey _LinqExpressionDirectionBorderBrushKey;
        private static ThemeResourceKey _LinqExpressionHasErrorBrushColorKey;
        private static ThemeResourceKey _LinqExpressionHasErrorBrushBrushKey;
        private static ThemeResourceKey _LinqExpressionHasErrorBrushHoverColorKey;
        private static ThemeResourceKey _LinqExpressionHasErrorBrushHoverBrushKey;
        private static ThemeResourceKey _LinqExpressionHeadersBackgroundColorKey;
        private static ThemeResourceKey _LinqExpressionHeadersBackgroundBrushKey;
        private static ThemeResourceKey _LinqExpressionHighlitedAndSelectedForegroundColorKey;
        private static ThemeResourceKey _LinqExpressionHighlitedAndSelectedForegroundBrushKey;
        private static ThemeResourceKey _LinqExpressionHighlitedBackgroundColorKey;
        private static ThemeResourceKey _LinqExpressionHighlitedBackgroundBrushKey;
        private static ThemeResourceKey _LinqExpressionHighlitedForegroundColorKey;
        private static ThemeResourceKey _LinqExpressionHighlitedForegroundBrushKey;
        private static ThemeResourceKey _LinqExpressionItemMenuMouseOverColorKey;
        private static ThemeResourceKey _LinqExpressionItemMenuMouseOverBrushKey;
        private static ThemeResourceKey _LinqExpressionItemMenuSelectedColorKey;
        private static ThemeResourceKey _LinqExpressionItemMenuSelectedBrushKey;
        private static ThemeResourceKey _LinqExpressionLinkChainColorKey;
        private static ThemeResourceKey _LinqExpressionLinkChainBrushKey;
        private static ThemeResourceKey _LinqExpressionLinkChainHiddenColorKey;
        private static ThemeResourceKey _LinqExpressionLinkChainHiddenBrushKey;
        private static ThemeResourceKey _LinqExpressionMainBorderColorKey;
        private static ThemeResourceKey _LinqExpressionMainBorderBrushKey;
        private static ThemeResourceKey _LinqHoverCodeBackgroundBrushColorKey;
        private static ThemeResourceKey _LinqHoverCodeBackgroundBrushBrushKey;
        private static ThemeResourceKey _LinqBreadCrumbButtonBackgroundColorKey;
        private static ThemeResourceKey _LinqBreadCrumbButtonBackgroundBrushKey;
        private static ThemeResourceKey _LinqSelectedCodeBackgroundBrushColorKey;
        private static ThemeResourceKey _LinqSelectedCodeBackgroundBrushBrushKey;
        private static ThemeResourceKey _LinqBreadCrumbButtonBackgroundSelectedColorKey;
        private static ThemeResourceKey _LinqBreadCrumbButtonBackgroundSelectedBrushKey;
        private static ThemeResourceKey _NoEntryIconBrushColorKey;
        private static ThemeResourceKey _NoEntryIconBrushBrushKey;
        private static ThemeResourceKey _PreviousNextButtonBackgroundHoverColorKey;
        private static ThemeResourceKey _PreviousNextButtonBackgroundHoverBrushKey;
        private static ThemeResourceKey _PreviousNextButtonBorderColorKey;
        private static ThemeResourceKey _PreviousNextButtonBorderBrushKey;
        private static ThemeResourceKey _LinqStrikeThroughBrushColorKey;
        private static ThemeResourceKey _LinqStrikeThroughBrushBrushKey;

        public static readonly Guid Category = new Guid("94848940-b383-4e14-a366-8ab2ca52da44");

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: DiscoverabilityWindowBorderBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey DiscoverabilityWindowBorderBrushColorKey => _DiscoverabilityWindowBorderBrushColorKey ?? (_DiscoverabilityWindowBorderBrushColorKey = new ThemeResourceKey(Category, @"DiscoverabilityWindowBorderBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: DiscoverabilityWindowBorderBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey DiscoverabilityWindowBorderBrushBrushKey => _DiscoverabilityWindowBorderBrushBrushKey ?? (_DiscoverabilityWindowBorderBrushBrushKey = new ThemeResourceKey(Category, @"DiscoverabilityWindowBorderBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqAnimationWindowButtonBackground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqAnimationWindowButtonBackgroundColorKey => _LinqAnimationWindowButtonBackgroundColorKey ?? (_LinqAnimationWindowButtonBackgroundColorKey = new ThemeResourceKey(Category, @"LinqAnimationWindowButtonBackground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqAnimationWindowButtonBackground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqAnimationWindowButtonBackgroundBrushKey => _LinqAnimationWindowButtonBackgroundBrushKey ?? (_LinqAnimationWindowButtonBackgroundBrushKey = new ThemeResourceKey(Category, @"LinqAnimationWindowButtonBackground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqAnimationWindowButtonBackgroundHover</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqAnimationWindowButtonBackgroundHoverColorKey => _LinqAnimationWindowButtonBackgroundHoverColorKey ?? (_LinqAnimationWindowButtonBackgroundHoverColorKey = new ThemeResourceKey(Category, @"LinqAnimationWindowButtonBackgroundHover", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqAnimationWindowButtonBackgroundHover</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqAnimationWindowButtonBackgroundHoverBrushKey => _LinqAnimationWindowButtonBackgroundHoverBrushKey ?? (_LinqAnimationWindowButtonBackgroundHoverBrushKey = new ThemeResourceKey(Category, @"LinqAnimationWindowButtonBackgroundHover", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: BrushTextBlockCustomExpressionForeground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey BrushTextBlockCustomExpressionForegroundColorKey => _BrushTextBlockCustomExpressionForegroundColorKey ?? (_BrushTextBlockCustomExpressionForegroundColorKey = new ThemeResourceKey(Category, @"BrushTextBlockCustomExpressionForeground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: BrushTextBlockCustomExpressionForeground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey BrushTextBlockCustomExpressionForegroundBrushKey => _BrushTextBlockCustomExpressionForegroundBrushKey ?? (_BrushTextBlockCustomExpressionForegroundBrushKey = new ThemeResourceKey(Category, @"BrushTextBlockCustomExpressionForeground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqCountForground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqCountForgroundColorKey => _LinqCountForgroundColorKey ?? (_LinqCountForgroundColorKey = new ThemeResourceKey(Category, @"LinqCountForground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqCountForground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqCountForgroundBrushKey => _LinqCountForgroundBrushKey ?? (_LinqCountForgroundBrushKey = new ThemeResourceKey(Category, @"LinqCountForground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LineConnectionBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LineConnectionBrushColorKey => _LineConnectionBrushColorKey ?? (_LineConnectionBrushColorKey = new ThemeResourceKey(Category, @"LineConnectionBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LineConnectionBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LineConnectionBrushBrushKey => _LineConnectionBrushBrushKey ?? (_LineConnectionBrushBrushKey = new ThemeResourceKey(Category, @"LineConnectionBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinkExpressionPartButton</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinkExpressionPartButtonColorKey => _LinkExpressionPartButtonColorKey ?? (_LinkExpressionPartButtonColorKey = new ThemeResourceKey(Category, @"LinkExpressionPartButton", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinkExpressionPartButton</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinkExpressionPartButtonBrushKey => _LinkExpressionPartButtonBrushKey ?? (_LinkExpressionPartButtonBrushKey = new ThemeResourceKey(Category, @"LinkExpressionPartButton", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinkExpressionPartButtonHover</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinkExpressionPartButtonHoverColorKey => _LinkExpressionPartButtonHoverColorKey ?? (_LinkExpressionPartButtonHoverColorKey = new ThemeResourceKey(Category, @"LinkExpressionPartButtonHover", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinkExpressionPartButtonHover</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinkExpressionPartButtonHoverBrushKey => _LinkExpressionPartButtonHoverBrushKey ?? (_LinkExpressionPartButtonHoverBrushKey = new ThemeResourceKey(Category, @"LinkExpressionPartButtonHover", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqBreadCrumbButtonBorderBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqBreadCrumbButtonBorderBrushColorKey => _LinqBreadCrumbButtonBorderBrushColorKey ?? (_LinqBreadCrumbButtonBorderBrushColorKey = new ThemeResourceKey(Category, @"LinqBreadCrumbButtonBorderBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqBreadCrumbButtonBorderBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqBreadCrumbButtonBorderBrushBrushKey => _LinqBreadCrumbButtonBorderBrushBrushKey ?? (_LinqBreadCrumbButtonBorderBrushBrushKey = new ThemeResourceKey(Category, @"LinqBreadCrumbButtonBorderBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqCodeButtonBackgroundBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqCodeButtonBackgroundBrushColorKey => _LinqCodeButtonBackgroundBrushColorKey ?? (_LinqCodeButtonBackgroundBrushColorKey = new ThemeResourceKey(Category, @"LinqCodeButtonBackgroundBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqCodeButtonBackgroundBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqCodeButtonBackgroundBrushBrushKey => _LinqCodeButtonBackgroundBrushBrushKey ?? (_LinqCodeButtonBackgroundBrushBrushKey = new ThemeResourceKey(Category, @"LinqCodeButtonBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqCountBorderBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqCountBorderBrushColorKey => _LinqCountBorderBrushColorKey ?? (_LinqCountBorderBrushColorKey = new ThemeResourceKey(Category, @"LinqCountBorderBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqCountBorderBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqCountBorderBrushBrushKey => _LinqCountBorderBrushBrushKey ?? (_LinqCountBorderBrushBrushKey = new ThemeResourceKey(Category, @"LinqCountBorderBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionButtonSelected</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionButtonSelectedColorKey => _LinqExpressionButtonSelectedColorKey ?? (_LinqExpressionButtonSelectedColorKey = new ThemeResourceKey(Category, @"LinqExpressionButtonSelected", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionButtonSelected</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionButtonSelectedBrushKey => _LinqExpressionButtonSelectedBrushKey ?? (_LinqExpressionButtonSelectedBrushKey = new ThemeResourceKey(Category, @"LinqExpressionButtonSelected", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionButtonSelectedHover</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionButtonSelectedHoverColorKey => _LinqExpressionButtonSelectedHoverColorKey ?? (_LinqExpressionButtonSelectedHoverColorKey = new ThemeResourceKey(Category, @"LinqExpressionButtonSelectedHover", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionButtonSelectedHover</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionButtonSelectedHoverBrushKey => _LinqExpressionButtonSelectedHoverBrushKey ?? (_LinqExpressionButtonSelectedHoverBrushKey = new ThemeResourceKey(Category, @"LinqExpressionButtonSelectedHover", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionCodeButtonBorder</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionCodeButtonBorderColorKey => _LinqExpressionCodeButtonBorderColorKey ?? (_LinqExpressionCodeButtonBorderColorKey = new ThemeResourceKey(Category, @"LinqExpressionCodeButtonBorder", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionCodeButtonBorder</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionCodeButtonBorderBrushKey => _LinqExpressionCodeButtonBorderBrushKey ?? (_LinqExpressionCodeButtonBorderBrushKey = new ThemeResourceKey(Category, @"LinqExpressionCodeButtonBorder", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionCodeSelectedForeground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionCodeSelectedForegroundColorKey => _LinqExpressionCodeSelectedForegroundColorKey ?? (_LinqExpressionCodeSelectedForegroundColorKey = new ThemeResourceKey(Category, @"LinqExpressionCodeSelectedForeground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionCodeSelectedForeground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionCodeSelectedForegroundBrushKey => _LinqExpressionCodeSelectedForegroundBrushKey ?? (_LinqExpressionCodeSelectedForegroundBrushKey = new ThemeResourceKey(Category, @"LinqExpressionCodeSelectedForeground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionDirectionBorder</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionDirectionBorderColorKey => _LinqExpressionDirectionBorderColorKey ?? (_LinqExpressionDirectionBorderColorKey = new ThemeResourceKey(Category, @"LinqExpressionDirectionBorder", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionDirectionBorder</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionDirectionBorderBrushKey => _LinqExpressionDirectionBorderBrushKey ?? (_LinqExpressionDirectionBorderBrushKey = new ThemeResourceKey(Category, @"LinqExpressionDirectionBorder", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHasErrorBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHasErrorBrushColorKey => _LinqExpressionHasErrorBrushColorKey ?? (_LinqExpressionHasErrorBrushColorKey = new ThemeResourceKey(Category, @"LinqExpressionHasErrorBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHasErrorBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHasErrorBrushBrushKey => _LinqExpressionHasErrorBrushBrushKey ?? (_LinqExpressionHasErrorBrushBrushKey = new ThemeResourceKey(Category, @"LinqExpressionHasErrorBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHasErrorBrushHover</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHasErrorBrushHoverColorKey => _LinqExpressionHasErrorBrushHoverColorKey ?? (_LinqExpressionHasErrorBrushHoverColorKey = new ThemeResourceKey(Category, @"LinqExpressionHasErrorBrushHover", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHasErrorBrushHover</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHasErrorBrushHoverBrushKey => _LinqExpressionHasErrorBrushHoverBrushKey ?? (_LinqExpressionHasErrorBrushHoverBrushKey = new ThemeResourceKey(Category, @"LinqExpressionHasErrorBrushHover", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHeadersBackground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHeadersBackgroundColorKey => _LinqExpressionHeadersBackgroundColorKey ?? (_LinqExpressionHeadersBackgroundColorKey = new ThemeResourceKey(Category, @"LinqExpressionHeadersBackground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHeadersBackground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHeadersBackgroundBrushKey => _LinqExpressionHeadersBackgroundBrushKey ?? (_LinqExpressionHeadersBackgroundBrushKey = new ThemeResourceKey(Category, @"LinqExpressionHeadersBackground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHighlitedAndSelectedForeground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHighlitedAndSelectedForegroundColorKey => _LinqExpressionHighlitedAndSelectedForegroundColorKey ?? (_LinqExpressionHighlitedAndSelectedForegroundColorKey = new ThemeResourceKey(Category, @"LinqExpressionHighlitedAndSelectedForeground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHighlitedAndSelectedForeground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHighlitedAndSelectedForegroundBrushKey => _LinqExpressionHighlitedAndSelectedForegroundBrushKey ?? (_LinqExpressionHighlitedAndSelectedForegroundBrushKey = new ThemeResourceKey(Category, @"LinqExpressionHighlitedAndSelectedForeground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHighlitedBackground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHighlitedBackgroundColorKey => _LinqExpressionHighlitedBackgroundColorKey ?? (_LinqExpressionHighlitedBackgroundColorKey = new ThemeResourceKey(Category, @"LinqExpressionHighlitedBackground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHighlitedBackground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHighlitedBackgroundBrushKey => _LinqExpressionHighlitedBackgroundBrushKey ?? (_LinqExpressionHighlitedBackgroundBrushKey = new ThemeResourceKey(Category, @"LinqExpressionHighlitedBackground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHighlitedForeground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHighlitedForegroundColorKey => _LinqExpressionHighlitedForegroundColorKey ?? (_LinqExpressionHighlitedForegroundColorKey = new ThemeResourceKey(Category, @"LinqExpressionHighlitedForeground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionHighlitedForeground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionHighlitedForegroundBrushKey => _LinqExpressionHighlitedForegroundBrushKey ?? (_LinqExpressionHighlitedForegroundBrushKey = new ThemeResourceKey(Category, @"LinqExpressionHighlitedForeground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionItemMenuMouseOver</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionItemMenuMouseOverColorKey => _LinqExpressionItemMenuMouseOverColorKey ?? (_LinqExpressionItemMenuMouseOverColorKey = new ThemeResourceKey(Category, @"LinqExpressionItemMenuMouseOver", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionItemMenuMouseOver</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionItemMenuMouseOverBrushKey => _LinqExpressionItemMenuMouseOverBrushKey ?? (_LinqExpressionItemMenuMouseOverBrushKey = new ThemeResourceKey(Category, @"LinqExpressionItemMenuMouseOver", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionItemMenuSelected</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionItemMenuSelectedColorKey => _LinqExpressionItemMenuSelectedColorKey ?? (_LinqExpressionItemMenuSelectedColorKey = new ThemeResourceKey(Category, @"LinqExpressionItemMenuSelected", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionItemMenuSelected</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionItemMenuSelectedBrushKey => _LinqExpressionItemMenuSelectedBrushKey ?? (_LinqExpressionItemMenuSelectedBrushKey = new ThemeResourceKey(Category, @"LinqExpressionItemMenuSelected", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionLinkChain</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionLinkChainColorKey => _LinqExpressionLinkChainColorKey ?? (_LinqExpressionLinkChainColorKey = new ThemeResourceKey(Category, @"LinqExpressionLinkChain", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionLinkChain</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionLinkChainBrushKey => _LinqExpressionLinkChainBrushKey ?? (_LinqExpressionLinkChainBrushKey = new ThemeResourceKey(Category, @"LinqExpressionLinkChain", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionLinkChainHidden</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionLinkChainHiddenColorKey => _LinqExpressionLinkChainHiddenColorKey ?? (_LinqExpressionLinkChainHiddenColorKey = new ThemeResourceKey(Category, @"LinqExpressionLinkChainHidden", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionLinkChainHidden</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionLinkChainHiddenBrushKey => _LinqExpressionLinkChainHiddenBrushKey ?? (_LinqExpressionLinkChainHiddenBrushKey = new ThemeResourceKey(Category, @"LinqExpressionLinkChainHidden", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionMainBorder</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionMainBorderColorKey => _LinqExpressionMainBorderColorKey ?? (_LinqExpressionMainBorderColorKey = new ThemeResourceKey(Category, @"LinqExpressionMainBorder", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqExpressionMainBorder</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqExpressionMainBorderBrushKey => _LinqExpressionMainBorderBrushKey ?? (_LinqExpressionMainBorderBrushKey = new ThemeResourceKey(Category, @"LinqExpressionMainBorder", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqHoverCodeBackgroundBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqHoverCodeBackgroundBrushColorKey => _LinqHoverCodeBackgroundBrushColorKey ?? (_LinqHoverCodeBackgroundBrushColorKey = new ThemeResourceKey(Category, @"LinqHoverCodeBackgroundBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqHoverCodeBackgroundBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqHoverCodeBackgroundBrushBrushKey => _LinqHoverCodeBackgroundBrushBrushKey ?? (_LinqHoverCodeBackgroundBrushBrushKey = new ThemeResourceKey(Category, @"LinqHoverCodeBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqBreadCrumbButtonBackground</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqBreadCrumbButtonBackgroundColorKey => _LinqBreadCrumbButtonBackgroundColorKey ?? (_LinqBreadCrumbButtonBackgroundColorKey = new ThemeResourceKey(Category, @"LinqBreadCrumbButtonBackground", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqBreadCrumbButtonBackground</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqBreadCrumbButtonBackgroundBrushKey => _LinqBreadCrumbButtonBackgroundBrushKey ?? (_LinqBreadCrumbButtonBackgroundBrushKey = new ThemeResourceKey(Category, @"LinqBreadCrumbButtonBackground", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqSelectedCodeBackgroundBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqSelectedCodeBackgroundBrushColorKey => _LinqSelectedCodeBackgroundBrushColorKey ?? (_LinqSelectedCodeBackgroundBrushColorKey = new ThemeResourceKey(Category, @"LinqSelectedCodeBackgroundBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqSelectedCodeBackgroundBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqSelectedCodeBackgroundBrushBrushKey => _LinqSelectedCodeBackgroundBrushBrushKey ?? (_LinqSelectedCodeBackgroundBrushBrushKey = new ThemeResourceKey(Category, @"LinqSelectedCodeBackgroundBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqBreadCrumbButtonBackgroundSelected</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqBreadCrumbButtonBackgroundSelectedColorKey => _LinqBreadCrumbButtonBackgroundSelectedColorKey ?? (_LinqBreadCrumbButtonBackgroundSelectedColorKey = new ThemeResourceKey(Category, @"LinqBreadCrumbButtonBackgroundSelected", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqBreadCrumbButtonBackgroundSelected</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqBreadCrumbButtonBackgroundSelectedBrushKey => _LinqBreadCrumbButtonBackgroundSelectedBrushKey ?? (_LinqBreadCrumbButtonBackgroundSelectedBrushKey = new ThemeResourceKey(Category, @"LinqBreadCrumbButtonBackgroundSelected", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: NoEntryIconBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey NoEntryIconBrushColorKey => _NoEntryIconBrushColorKey ?? (_NoEntryIconBrushColorKey = new ThemeResourceKey(Category, @"NoEntryIconBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: NoEntryIconBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey NoEntryIconBrushBrushKey => _NoEntryIconBrushBrushKey ?? (_NoEntryIconBrushBrushKey = new ThemeResourceKey(Category, @"NoEntryIconBrush", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: PreviousNextButtonBackgroundHover</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey PreviousNextButtonBackgroundHoverColorKey => _PreviousNextButtonBackgroundHoverColorKey ?? (_PreviousNextButtonBackgroundHoverColorKey = new ThemeResourceKey(Category, @"PreviousNextButtonBackgroundHover", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: PreviousNextButtonBackgroundHover</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey PreviousNextButtonBackgroundHoverBrushKey => _PreviousNextButtonBackgroundHoverBrushKey ?? (_PreviousNextButtonBackgroundHoverBrushKey = new ThemeResourceKey(Category, @"PreviousNextButtonBackgroundHover", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: PreviousNextButtonBorder</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey PreviousNextButtonBorderColorKey => _PreviousNextButtonBorderColorKey ?? (_PreviousNextButtonBorderColorKey = new ThemeResourceKey(Category, @"PreviousNextButtonBorder", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: PreviousNextButtonBorder</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey PreviousNextButtonBorderBrushKey => _PreviousNextButtonBorderBrushKey ?? (_PreviousNextButtonBorderBrushKey = new ThemeResourceKey(Category, @"PreviousNextButtonBorder", ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqStrikeThroughBrush</para>
        /// <para>Type: Color</para>
        /// </summary>
        public static ThemeResourceKey LinqStrikeThroughBrushColorKey => _LinqStrikeThroughBrushColorKey ?? (_LinqStrikeThroughBrushColorKey = new ThemeResourceKey(Category, @"LinqStrikeThroughBrush", ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Provides a WPF resource key for the following resource:
        /// <para>Resource Name: LinqStrikeThroughBrush</para>
        /// <para>Type: Brush</para>
        /// </summary>
        public static ThemeResourceKey LinqStrikeThroughBrushBrushKey => _LinqStrikeThroughBrushBrushKey ?? (_LinqStrikeThroughBrushBrushKey = new ThemeResourceKey(Category, @"LinqStrikeThroughBrush", ThemeResourceKeyType.BackgroundBrush));
    }
}
