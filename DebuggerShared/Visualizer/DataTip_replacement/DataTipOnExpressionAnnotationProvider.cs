/*
 * Shows a debugger data tip for the expression bound to a hovered WPF element. The element's
 * DataContext must be an ExpressionViewModel whose value is a DebugValue, whose expression is
 * present and whose data is not stale. The value is then relabelled with the expression's source
 * text and passed, inside a DataTipInfo, to whichever provider DataTipProviderFactory selects. The
 * provider's result is returned; in every other case the method returns false.
 */
using System;
using System.Windows;
using DebuggerShared.Behaviors;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    public class DataTipOnExpressionAnnotationProvider : IShowWindowProvider
    {
        public bool ShowWindowOn(FrameworkElement element)
        {
            var expressionViewModel = ExtractExpressionWithValue(element);

            if (expressionViewModel != null)
            {
                var extractedValue = expressionViewModel.ExpressionWithValue.Value;
                var extractedExpression = expressionViewModel.ExpressionWithValue.Expression;

                if (extractedValue is DebugValue && extractedExpression != null && !expressionViewModel.IsShowingStaleData())
                {
                    // The data tip then shows the expression's source text as the name, rather
                    // than the value's earlier display name.
                    var debugValue = extractedValue.ChangeDisplayName(extractedExpression.ToString());

                    // The more specific IdentifierAnnotationViewModel case is listed before the
                    // general ExpressionViewModel case, so annotations on identifiers get the HUD
                    // context.
                    var dataTipInfo = new DataTipInfo(
                        new SwitchOnType<ExpressionViewModel, SolvaVexContext>(expressionViewModel)
                            .Case<IdentifierAnnotationViewModel>(_ => SolvaVexContext.HudDataTip)
                            .Case<ExpressionViewModel>(_ => SolvaVexContext.SimplifyDataTip)
                            .Default(_ => SolvaVexContext.DataTip),
                        extractedExpression.SyntaxTree,
                        extractedExpression.Span,
                        debugValue,
                        extractedExpression.NormalizeWhitespace().ToString());

                    // 5 is passed as the aura size; the tip may close once the mouse has left the
                    // element. Closed is passed as its current delegate, so handlers added after
                    // this call are not included, and it is null if none were attached.
                    return VisualStudioServices.
                        ComponentModel.
                        GetService<DataTipProviderFactory>().
                        GetDataTipProvider().
                        ShowDataTip(dataTipInfo, 5, () => !element.IsMouseOver, Closed);
                }
            }

            return false;
        }

        public event EventHandler Closed;

        /// <summary>
        /// Returns null when the element's DataContext is not an ExpressionViewModel, which makes
        /// ShowWindowOn return false.
        /// </summary>
        private static ExpressionViewModel ExtractExpressionWithValue(FrameworkElement element)
        {
            var expressionViewModel = element.DataContext as ExpressionViewModel;
            if (expressionViewModel != null)
                return expressionViewModel;

            return null;
        }
    }
}
