/*
 * Builds the nested Start debugging menu shown at the caret while the IDE is in design mode. Its
 * three child entries come from injected builders. Visibility combines the design-mode check with
 * the base rules. The children are built on demand from one VsCommandContextData that wraps the
 * caret context's SolvaVexContext, so all three entries see the same context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Commands.Menus;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class StartDebuggingMenuItemBuilder : NestedMenuItemBuilder<CaretContextData>
    {
        /// <summary>
        /// The child builders arrive through MEF constructor injection, and the constructor only
        /// stores them.
        /// </summary>
        private readonly StartDebuggingThisProjectMenuItemBuilder _startDebuggingThis;
        private readonly StartDebuggingStartupProjectMenuItemBuilder _startDebuggingStartup;
        private readonly EditStartupProjectPropertiesMenuItemBuilder _editStartupProjectProperties;
        [ImportingConstructor]
        public StartDebuggingMenuItemBuilder(StartDebuggingThisProjectMenuItemBuilder startDebuggingThis,
            StartDebuggingStartupProjectMenuItemBuilder startDebuggingStartup,
            EditStartupProjectPropertiesMenuItemBuilder editStartupProjectProperties)
        {
            try
            {
                _editStartupProjectProperties = editStartupProjectProperties;
                _startDebuggingStartup = startDebuggingStartup;
                _startDebuggingThis = startDebuggingThis;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActions_StartDebugging";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MakeHeader("_Start debugging");
        }

        protected override bool IsVisible(CaretContextData context)
        {
            // dbgDesignMode means no debug session is running or paused, so the menu is hidden
            // once debugging has started; the base visibility rules must also pass.
            return context.Mode == EnvDTE.dbgDebugMode.dbgDesignMode && base.IsVisible(context);
        }

        protected override IEnumerable<MenuItemViewModel> GetChildren(CaretContextData context)
        {
            // One command context is created per call and shared by the three builders. The array
            // order fixes the menu order: this project, then the startup project, then the startup
            // project's properties.
            var vsCommandContextData = new VsCommandContextData(context.SolvaVexContext);
            return new[]
            {
                _startDebuggingThis.Build(vsCommandContextData),
                _startDebuggingStartup.Build(vsCommandContextData), 
                _editStartupProjectProperties.Build(vsCommandContextData)
            };
        }
    }
}
