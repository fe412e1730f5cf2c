/*
 * Supplies the reduced edition's context menu for an inspected expression: three copy entries and
 * no wand entries. MEF creates one shared instance through the importing constructor, so every
 * menu request reuses the same three injected builders. Each builder's Build receives the same
 * context, and the entries come out in copy, copy-expression, copy-value order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [FeatureExport(typeof(ISimplifyContextMenuFactory), true)]
    internal class LiteVersionSimplifyContextMenuFactory : MenuFactory<ExpressionTextAndValue>,
        ISimplifyContextMenuFactory
    {
        #region Fields
        private readonly CopyMenuItemBuilder _copy;
        private readonly CopyExpressionMenuItemBuilder _copyExpression;
        private readonly CopyValueMenuItemBuilder _copyValue;

        #endregion


        #region Ctor
        [ImportingConstructor]
        public LiteVersionSimplifyContextMenuFactory(CopyMenuItemBuilder copy,
            CopyExpressionMenuItemBuilder copyExpression,
            CopyValueMenuItemBuilder copyValue)
        {
            try
            {
                _copy = copy;
                _copyExpression = copyExpression;
                _copyValue = copyValue;
            }
            catch (Exception ex)
            {
                // The failure is only logged, without showing the error notification UI, so
                // composition goes on.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }
        #endregion


        /// <summary>
        /// Because this is an iterator, no Build call runs until the caller enumerates the items,
        /// and every new enumeration builds fresh items.
        /// </summary>
        public virtual IEnumerable<MenuItemViewModel> GetContextMenuItems(ExpressionTextAndValue context)
        {
            yield return _copy.Build(context);
            yield return _copyExpression.Build(context);
            yield return _copyValue.Build(context);
        }

        /// <summary>
        /// This edition never offers wand entries, so the sequence is always empty.
        /// </summary>
        public virtual IEnumerable<MenuItemViewModel> GetWandMenuItems(ExpressionTextAndValue context)
        {
            return Enumerable.Empty<MenuItemViewModel>();
        }
    }
}
