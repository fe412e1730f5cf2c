/*
 * Adds the context-menu entry "Show values only on yellow line", which selects glance mode 2 in
 * ElviRioSettings. The exported builder shows the item checked while the stored mode equals 2. The
 * exported command writes 2 and saves the settings when the mode differs. Because CanExecuteImpl
 * accepts every context, the item's visibility does not depend on the expression under the cursor.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using SafeDebuggerShared.Services.Telemetries;
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Commands.Context
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class GlanceExecutableLineCommandBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
		[ImportingConstructor]
		public GlanceExecutableLineCommandBuilder(GlanceExecutableLineCommand command) : base(command)
		{
		}

		protected override string GetIcon(ExpressionTextAndValue context)
		{
			return "AlwaysShowALocalGlance";
		}
		protected override bool GetIsChecked(ExpressionTextAndValue context)
		{
			// This is compared against the stored value when the item is built, so the check mark
			// follows whichever of the three glance commands ran last.
			return ElviRioSettings.Default.GlanceMode == 2;
		}
		protected override RichText GetHeader(ExpressionTextAndValue context)
		{
			return MakeHeader("Show values only on yellow line", false);
		}
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class GlanceExecutableLineCommand : ContextCommand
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
            // If mode 2 is already stored, there is nothing to change or save.
            if (ElviRioSettings.Default.GlanceMode == 2)
            {
                return;
            }

            // Setting 2 here replaces mode 1 or 3, which unchecks those entries the next time the
            // menu is built.
            ElviRioSettings.Default.GlanceMode = 2;
            ElviRioSettings.Default.Save();
        }
	}
}
