/*
 * Three copy commands share a base that requires both an expression text and a value and puts a
 * built string on the clipboard; each subclass only chooses that string and its telemetry action.
 * Three menu-item builders wrap one command apiece with the "Copy" icon and their own header text.
 * All six classes are exported as shared MEF parts.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    /// <summary>
    /// Copies an expression and its value (as "expression = value"), the expression alone, or the value alone.
    /// </summary>
    public abstract class CopyContextCommandBase : ContextCommand
    {
        /// <summary>
        /// Supplies the clipboard text; ExecuteImpl hands it unchanged to Clipboard.SetText, so
        /// subclasses do all formatting here.
        /// </summary>
        protected abstract string BuildString(ExpressionTextAndValue context);

        /// <summary>
        /// Shortens debugger-type-proxy parts of the expression text through
        /// DebugCollectionProxyNameConverter; the full copy and the expression-only copy use it,
        /// while the value-only copy does not.
        /// </summary>
        protected static string Expression(ExpressionTextAndValue context) =>
            DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(context.ExpressionText);

        /// <summary>
        /// Both parts are required even for the expression-only and value-only copies, so all three
        /// commands are available or unavailable together.
        /// </summary>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return context.ExpressionText != null && context.Value != null;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            Clipboard.SetText(BuildString(context));
        }
    }

    /// <summary>
    /// With the shared creation policy the container makes one instance, which the matching
    /// menu-item builder receives through its importing constructor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyContextCommand : CopyContextCommandBase
    {
        /// <summary>
        /// For expression "list", the copied text is "list = " followed by the value's PrettyPrint
        /// text.
        /// </summary>
        protected override string BuildString(ExpressionTextAndValue context) => Expression(context) + " = " + context.Value.PrettyPrint();

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.FeatureCopy;
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyExpressionContextCommand : CopyContextCommandBase
    {
        protected override string BuildString(ExpressionTextAndValue context) => Expression(context);

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.FeatureCopyExpression;
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyValueContextCommand : CopyContextCommandBase
    {
        protected override string BuildString(ExpressionTextAndValue context) => context.Value.PrettyPrint();

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.FeatureCopyValue;
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        /// <summary>
        /// MEF supplies the shared CopyContextCommand, and the base builder binds the menu item to
        /// it.
        /// </summary>
        [ImportingConstructor]
        public CopyMenuItemBuilder(CopyContextCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context) => "Copy";

        protected override RichText GetHeader(ExpressionTextAndValue context) => MakeHeader("Copy", false);
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyExpressionMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public CopyExpressionMenuItemBuilder(CopyExpressionContextCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context) => "Copy";

        protected override RichText GetHeader(ExpressionTextAndValue context) => MakeHeader("Copy expression", false);
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CopyValueMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public CopyValueMenuItemBuilder(CopyValueContextCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context) => "Copy";

        protected override RichText GetHeader(ExpressionTextAndValue context) => MakeHeader("Copy value", false);
    }
}
