/*
 * Command that opens the settings dialog on the HUD preview tab, whatever the inspected expression
 * is. MEF supplies one shared instance with the options provider factory through its constructor.
 * Its reported telemetry action is fixed, and it can always run.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Package.Menus.MenuCommands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Dialogs.Options;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class OpenOptionWindowCommand : ContextCommand
    {
        readonly OptionWindowProviderFactory _optionWindowProviderFactory;

        [ImportingConstructor]
        public OpenOptionWindowCommand(OptionWindowProviderFactory optionWindowProviderFactory)
        {
            try
            {
                _optionWindowProviderFactory = optionWindowProviderFactory;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureStatementVisualizaion;
        }

        /// <summary>
        /// The context is ignored, so the command is always available.
        /// </summary>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return true;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // Re-checking here means a subclass that overrides CanExecuteImpl still gates
            // execution.
            if (!CanExecuteImpl(context)) return;

            // The provider is requested from the factory on every execution rather than kept in a
            // field.
            _optionWindowProviderFactory.GetOptionWindowProvider().ShowOptions(OptionsTabEnum.HudPreview);
        }
    }
}
