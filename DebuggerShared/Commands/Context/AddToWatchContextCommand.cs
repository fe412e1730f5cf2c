/*
 * Adds the selected expression to the Visual Studio watch window through the DTE command
 * Debug.AddWatch, after removing debugger type-proxy text from it.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddToWatchContextCommand : ContextCommand
    {
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureAddToWatch;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // Rejecting a null expression here matters, because AddWatch calls Replace on the text
            // and would fail on null.
            return context.ExpressionText != null && context.SolvaVexContext != SolvaVexContext.QuickInfoTip;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            AddWatch(DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(context.ExpressionText));
        }

        public static void AddWatch(string watchText)
        {
            // Each Environment.NewLine becomes a space, so on Windows the multi-line expression
            // "a\r\n.B" is sent as the single line "a .B".
            watchText = watchText.Replace(Environment.NewLine, " ");
            VisualStudioServices.Dte.ExecuteCommand("Debug.AddWatch", watchText);
        }
    }
}
