/*
 * Builds the quick-action menu item for ShowAllInstancesQuickActionCommand. The header names the
 * caret's type, the behaviour is created for the expression under the caret, and the item gets
 * very high priority.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowAllInstancesQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;

        [ImportingConstructor]
        public ShowAllInstancesQuickActionMenuItemBuilder(ShowAllInstancesQuickActionCommand command, SingleSpanHighlightCodeBehaviorFactory behaviorFactory) : base(command)
        {
            try
            {
                _behaviorFactory = behaviorFactory;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "ShowAllInstances";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            // MinimallyQualifiedFormat keeps the header short, unlike the CSharpErrorMessageFormat
            // name the command passes to the service.
            var type = context.SymbolTypeUnderCaret.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);

            // A value type's instances can only be found on the heap when boxed, which the header
            // says for value types.
            var prefix = context.SymbolTypeUnderCaret.IsValueType ? "Show all boxed _instances of " : "Show all _instances of ";
            // Only the type name gets the emphasis brush, read from the application's resources by
            // its theme key.
            return new RichText(new RichTextFragment(prefix),
                new RichTextFragment(type,
                    (Brush)System.Windows.Application.Current.Resources[ThemeResourcesText.QuickActionEmphasisColorBrushKey]));
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            return _behaviorFactory.Create(context.ExpressionUnderCaret);
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            return MenuItemPriority.VeryHigh;
        }
    }
}
