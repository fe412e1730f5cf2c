/*
 * Adds the context-menu entry "Don't show values", which selects glance mode 3. The builder shows
 * the item checked while ElviRioSettings holds 3. The command stores 3 and saves the settings, but
 * skips the write if mode 3 is already set. This completes the set of three glance-mode entries,
 * alongside modes 1 and 2.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
	public class HideGlanceCommandBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
		[ImportingConstructor]
		public HideGlanceCommandBuilder(HideGlanceCommand command) : base(command)
		{
		}

		protected override string GetIcon(ExpressionTextAndValue context)
		{
			return "DontShow";
		}

		protected override bool GetIsChecked(ExpressionTextAndValue context)
		{
			// The check state comes from the stored setting, not from any state kept on this
			// builder.
			return ElviRioSettings.Default.GlanceMode == 3;
		}

		protected override RichText GetHeader(ExpressionTextAndValue context)
		{
			return MakeHeader("Don't show values", false);
		}
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class HideGlanceCommand : ContextCommand
	{
		public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
		{
			return TelemetryAction.FeatureStatementVisualizaion;
		}

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return true;
        }
        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            if (!CanExecuteImpl(context))
            {
                return;
            }
            // Selecting the entry again while mode 3 is active leaves the settings untouched.
            if (ElviRioSettings.Default.GlanceMode == 3)
			{
				return;
			}

			// The new mode is assigned first and then saved, the same order the mode 1 and mode 2
			// commands use.
			ElviRioSettings.Default.GlanceMode = 3;
			ElviRioSettings.Default.Save();

		}
	}
}
