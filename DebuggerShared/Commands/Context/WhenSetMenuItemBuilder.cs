/*
 * Builds the nested "When set..." context menu. Its two children are the add-setter-breakpoint and
 * add-setter-tracepoint items, each produced by its own builder supplied through MEF.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class WhenSetMenuItemBuilder : NestedMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public WhenSetMenuItemBuilder(AddSetterBreakpointMenuItemBuilder addBreakpointMenu,
                                      AddSetterTracepointMenuItemBuilder addTracepointMenu)
        {
            try
            {
                _addBreakpointMenu = addBreakpointMenu;
                _addTracepointMenu = addTracepointMenu;
            }
            catch ( System.Exception ex )
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "Error in MEF ctor" , ex );
            }
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "QuickActions_TracepointWithBP";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return "When set...";
        }

        /// <summary>
        /// Children are yielded lazily and rebuilt from the given context each time the sequence is
        /// enumerated, with the breakpoint item first and the tracepoint item second.
        /// </summary>
        protected override IEnumerable<MenuItemViewModel> GetChildren(ExpressionTextAndValue context)
        {
            yield return _addBreakpointMenu.Build(context);
            yield return _addTracepointMenu.Build(context);
        }

        /// <summary>
        /// Assigned once in the constructor; GetChildren calls Build on each of them for every
        /// context.
        /// </summary>
        private readonly AddSetterBreakpointMenuItemBuilder _addBreakpointMenu;
        private readonly AddSetterTracepointMenuItemBuilder _addTracepointMenu;
    }
}
