/*
 * Assembles two menus for an expression and its value from eight injected item builders. The
 * right-click menu lists copy, copy expression, copy value and add to watch, then a separator,
 * then compare, show all instances, create tracepoint and conditional breakpoint. The wand menu
 * reuses the last three of these builders in reverse order. Both methods are virtual iterators, so
 * a subclass can reorder or extend them, and no builder runs until the menu is enumerated.
 */
namespace DebuggerShared.Commands.Menus
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using DebuggerShared.Commands.Context;
    using DebuggerShared.Commands.QuickActions.Context;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [FeatureExport(typeof(ISimplifyContextMenuFactory), false)]
    class SimplifyContextMenuFactory : MenuFactory<ExpressionTextAndValue>, ISimplifyContextMenuFactory
    {
        readonly AddToWatchMenuItemBuilder _addToWatch;
        readonly CompareMenuItemBuilder _compare;
        readonly CopyMenuItemBuilder _copy;
        readonly CopyExpressionMenuItemBuilder _copyExpression;
        readonly CopyValueMenuItemBuilder _copyValue;
        readonly AddConditionalBreakpointMenuItemBuilder _addConditionalBreakpoint;
        readonly CreateTracepointMenuItemBuilder _createTracepoint;
        readonly ShowAllInstancesMenuItemBuilder _showAllInstances;

        /// <summary>
        /// MEF must supply every builder. An exception during assignment is only logged, without
        /// the error UI, which can leave fields unset.
        /// </summary>
        [ImportingConstructor]
        public SimplifyContextMenuFactory(
            AddToWatchMenuItemBuilder addToWatch,
            CompareMenuItemBuilder compare,
            CopyMenuItemBuilder copy,
            CopyExpressionMenuItemBuilder copyExpression,
            CopyValueMenuItemBuilder copyValue,
            AddConditionalBreakpointMenuItemBuilder addConditionalBreakpoint,
            CreateTracepointMenuItemBuilder createTracepoint,
            ShowAllInstancesMenuItemBuilder showAllInstances)
        {
            try
            {
                _addToWatch = addToWatch;
                _compare = compare;
                _copy = copy;
                _copyExpression = copyExpression;
                _copyValue = copyValue;
                _addConditionalBreakpoint = addConditionalBreakpoint;
                _createTracepoint = createTracepoint;
                _showAllInstances = showAllInstances;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public virtual IEnumerable<MenuItemViewModel> GetContextMenuItems(ExpressionTextAndValue context)
        {
            yield return _copy.Build(context);
            yield return _copyExpression.Build(context);
            yield return _copyValue.Build(context);
            yield return _addToWatch.Build(context);

            // Separates the copy and watch group from the debugging actions.
            yield return MenuItemViewModel.Seperator;

            yield return _compare.Build(context);
            yield return _showAllInstances.Build(context);
            yield return _createTracepoint.Build(context);
            yield return _addConditionalBreakpoint.Build(context);
        }

        public virtual IEnumerable<MenuItemViewModel> GetWandMenuItems(ExpressionTextAndValue context)
        {
            // Uses the same builders as the end of the context menu, but reversed: breakpoint
            // first, instances last.
            yield return _addConditionalBreakpoint.Build(context);
            yield return _createTracepoint.Build(context);
            yield return _showAllInstances.Build(context);
        }
    }
}
