/*
 * Adds an "Export" entry for a watched expression's value and defines the command behind it. The
 * command is allowed only for values that are not null, not fake and not strings, primitives,
 * decimals or enums, and whose expression can be evaluated again later. When run, it opens an
 * export view whose view model gets the value, the theming manager, a callback that closes the
 * window and the current semantic position from the debug controller.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Export;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExportMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public ExportMenuItemBuilder(ExportDefaultCommand exportDefaultCommand) : base(exportDefaultCommand)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "WatchMenu_ExportIcon";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return "Export";
        }

        /// <summary>
        /// Exported separately, so the container can inject it into the builder's constructor.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public class ExportDefaultCommand : ContextCommand
        {
            private readonly IThemingManager _themingManager;

            /// <summary>
            /// Filled in by property import after construction, which is why only ExecuteImpl reads
            /// it and the constructor does not.
            /// </summary>
            [Import]
            public DebugController DebugController { get; set; }

            protected override bool CanExecuteImpl(ExpressionTextAndValue parameter)
            {
                // For values that are not DebugValue the cast gives null, and such values skip the
                // fake check and go straight to the type and null checks.
                var debugValue = parameter.Value as DebugValue;
                if (!CanEvaluateExpressionInTheFuture(parameter))
                {
                    return false;
                }
                if (debugValue != null && debugValue.IsFake)
                {
                    return false;
                }
                // Only non-null composite values remain, since simple scalars and strings are not
                // offered for export.
                return !parameter.Value.IsStringOrPrimitiveOrDecimalOrEnum() && !parameter.Value.IsNull;
            }

            [ImportingConstructor]
            public ExportDefaultCommand(IThemingManager themingManager)
            {
                try
                {
                    _themingManager = themingManager;
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
                }
            }

            protected override void ExecuteImpl(ExpressionTextAndValue parameter)
            {
                var window = new ExportObjectView();
                // The close lambda captures this window, so the view model can close the view that
                // holds it. The parse data is refreshed at the moment of execution, so the
                // semantic position matches the current stop.
                window.DataContext = new ExportObjectViewModel(parameter.Value,_themingManager, ()=> window.Close(), DebugController.GetUpdatedParseData().SemanticPosition);
            }

            public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
            {
                return TelemetryAction.Export;
            }
        }
    }
}
