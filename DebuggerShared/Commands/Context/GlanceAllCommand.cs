/*
 * Adds the context-menu entry "Show values everywhere", which selects glance mode 1 in the shared
 * ElviRioSettings. The builder wraps the exported GlanceAllCommand and marks the item checked
 * while mode 1 is stored. Running the command stores mode 1 and saves it. The sibling commands use
 * modes 2 and 3, so at most one of the three entries appears checked.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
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
	public class GlanceAllCommandBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
		[ImportingConstructor]
		public GlanceAllCommandBuilder(GlanceAllCommand command) : base(command)
		{
		}

		protected override string GetIcon(ExpressionTextAndValue context)
		{
			return "ShowAllInMagicGlanceMode";
		}

        protected override bool GetIsChecked(ExpressionTextAndValue context)
        {
            // This is read when the menu item is built, so the check mark shows the mode that was
            // stored at that moment.
            return ElviRioSettings.Default.GlanceMode == 1;
        }

		protected override RichText GetHeader(ExpressionTextAndValue context)
		{
			return MakeHeader("Show values everywhere", false);
		}
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class GlanceAllCommand : ContextCommand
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

            // If mode 1 is already active, return early so the settings are not saved again.
            if (ElviRioSettings.Default.GlanceMode == 1)
            {
                return;
            }

            // Assign the value before calling Save so that the saved settings hold mode 1.
            ElviRioSettings.Default.GlanceMode = 1;
            ElviRioSettings.Default.Save();
		}
	}
}
