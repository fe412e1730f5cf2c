/*
 * Builds the watches control's context menus from injected menu-item builders and is exported as
 * one shared instance. Three iterator methods return the full context menu, the wand menu and the
 * filter menu, and nothing is built until the caller enumerates them. Some builders take the whole
 * WatchContextData, and others take the single expression text and value taken from it. Those
 * single-expression builders appear only when that value is non-null.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using DebuggerShared.Services; 
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>
    /// Supplies the Watches control's context menu upon request.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class WatchControlMenuFactory : MenuFactory<WatchContextData>
    {
        /// <summary>
        /// One field per builder; the menu methods decide which builders take the whole context and
        /// which take the single expression.
        /// </summary>
        private readonly Context.AddToWatchMenuItemBuilder _addToWatch;
        private readonly QuickActions.Context.CompareMenuItemBuilder _compare;
        private readonly Context.AddConditionalBreakpointMenuItemBuilder _addConditionalBreakpoint;
        private readonly Context.CreateTracepointMenuItemBuilder _createTracepoint;
        private readonly Context.ShowAllInstancesMenuItemBuilder _showAllInstances;
        private readonly Watch.AddCustomExpressionMenuItemBuilder _addCustomExpression;
        private readonly Watch.ClearFilterMenuItemBuilder _clearFilter;
        private readonly Watch.DeleteCustomExpressionMenuItemBuilder _deleteCustomExpression;
        private readonly Watch.DeleteObjectIdMenuItemBuilder _deleteObjectId;
        private readonly Watch.EditFilterMenuItemBuilder _editFilter;
        private readonly Watch.GoToDefinitionMenuItemBuilder _goToDefinition;
        private readonly Watch.HexadecimalDisplayMenuItemBuilder _hexadecimalDisplay;
        private readonly Watch.MakeObjectIdMenuItemBuilder _makeObjectId;
        private readonly Watch.CopyWatchMenuItemBuilder _copy;
        private readonly Watch.WatchCopyExpressionMenuItemBuilder _copyExpression;
        private readonly Watch.WatchCopyValuesExpressionMenuItemBuilder _copyValues;
        private readonly Context.WhenSetMenuItemBuilder _whenSet;
        private readonly QuickActions.Context.ExportMenuItemBuilder _exportMenuItemBuilder;
        private readonly QuickActions.Context.ExportToExcelMenuItemBuilder _exportToExcelMenuItemBuilder;

        [ImportingConstructor]
        public WatchControlMenuFactory(Context.AddToWatchMenuItemBuilder addToWatch,
            QuickActions.Context.CompareMenuItemBuilder compare,
            Context.AddConditionalBreakpointMenuItemBuilder addConditionalBreakpoint,
            Context.CreateTracepointMenuItemBuilder createTracepoint,
            Context.ShowAllInstancesMenuItemBuilder showAllInstances,
            Watch.AddCustomExpressionMenuItemBuilder addCustomExpression,
            Watch.ClearFilterMenuItemBuilder clearFilter,
            Watch.DeleteCustomExpressionMenuItemBuilder deleteCustomExpression,
            Watch.DeleteObjectIdMenuItemBuilder deleteObjectId,
            Watch.EditFilterMenuItemBuilder editFilter,
            Watch.GoToDefinitionMenuItemBuilder goToDefinition,
            Watch.HexadecimalDisplayMenuItemBuilder hexadecimalDisplay,
            Watch.MakeObjectIdMenuItemBuilder makeObjectId,
            Watch.CopyWatchMenuItemBuilder copy,
            Watch.WatchCopyExpressionMenuItemBuilder copyExpression,
            Watch.WatchCopyValuesExpressionMenuItemBuilder copyValues,
            Context.WhenSetMenuItemBuilder whenSet,
            QuickActions.Context.ExportMenuItemBuilder exportMenuItemBuilder,
            QuickActions.Context.ExportToExcelMenuItemBuilder exportToExcelMenuItemBuilder)
        {
            try
            {
                _addToWatch = addToWatch;
                _compare = compare;
                _addConditionalBreakpoint = addConditionalBreakpoint;
                _createTracepoint = createTracepoint;
                _showAllInstances = showAllInstances;
                _addCustomExpression = addCustomExpression;
                _clearFilter = clearFilter;
                _deleteCustomExpression = deleteCustomExpression;
                _deleteObjectId = deleteObjectId;
                _editFilter = editFilter;
                _goToDefinition = goToDefinition;
                _hexadecimalDisplay = hexadecimalDisplay;
                _makeObjectId = makeObjectId;
                _copy = copy;
                _copyExpression = copyExpression;
                _copyValues = copyValues;
                _whenSet = whenSet;
                _exportMenuItemBuilder = exportMenuItemBuilder;
                _exportToExcelMenuItemBuilder = exportToExcelMenuItemBuilder;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
                // Sometimes an exception occurs in the constructor, for some reason we aren't sure yet
            }
        }

        /// <summary>
        /// Virtual iterator: each enumeration rebuilds every item and reads the single expression
        /// again.
        /// </summary>
        public virtual IEnumerable<MenuItemViewModel> GetMenuItems(WatchContextData context)
        {
            // When this is null, the middle block is skipped, including both separators, so the
            // menu holds only the items built from the whole context.
            var etav = context.GetSingleExpressionTextAndValue();

            // The three copy items always come first, whatever the selection.
            yield return _copy.Build(context);
            yield return _copyExpression.Build(context);
            yield return _copyValues.Build(context);

            if (null != etav)
            {
                yield return _goToDefinition.Build(etav);
                yield return _addToWatch.Build(etav);
                // The separator splits navigation items from the analysis and export group.
                yield return MenuItemViewModel.Seperator;

                yield return _compare.Build(etav);
                yield return _showAllInstances.Build(etav);
                yield return _createTracepoint.Build(etav);
                yield return _exportMenuItemBuilder.Build(etav);
                yield return _exportToExcelMenuItemBuilder.Build(etav);
                yield return _addConditionalBreakpoint.Build(etav);
                // A trailing separator, so the context-wide items below are set apart only when
                // the single-expression block was emitted.
                yield return MenuItemViewModel.Seperator;
            }
          
            // These context-wide items are always yielded, in this order, at the end of the menu.
            yield return _addCustomExpression.Build(context);
            yield return _deleteCustomExpression.Build(context);
            yield return _editFilter.Build(context);
            yield return _clearFilter.Build(context);
            yield return _makeObjectId.Build(context);
            yield return _deleteObjectId.Build(context);
            yield return _hexadecimalDisplay.Build(context);
        }

        /// <summary>
        /// The wand menu uses a different order and has no separators. It starts with the
        /// custom-expression and filter-edit items, and among the menus it alone includes WhenSet.
        /// It leaves out the copy, clear-filter, delete, object-id and hexadecimal items.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetWandMenuItems(WatchContextData context)
        {
            yield return _addCustomExpression.Build(context);
            yield return _editFilter.Build(context);

            // The single expression is read only after the first two items have been yielded,
            // because the iterator runs lazily.
            var etav = context.GetSingleExpressionTextAndValue();
            if (null != etav)
            {
                yield return _goToDefinition.Build(etav);
                yield return _whenSet.Build(etav);
                yield return _compare.Build(etav);
                yield return _exportMenuItemBuilder.Build(etav);
                yield return _exportToExcelMenuItemBuilder.Build(etav);
                yield return _addConditionalBreakpoint.Build(etav);
                yield return _createTracepoint.Build(etav);
                yield return _showAllInstances.Build(etav);
            }
        }

        /// <summary>
        /// A filter-only menu made of the edit and clear filter items, both built from the whole
        /// context.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetFilterMenu(WatchContextData context)
        {
            yield return _editFilter.Build(context);
            yield return _clearFilter.Build(context);
        }
    }
}
