/*
 * Turns a context object into editor margin items. Each injected builder makes one menu item from
 * the context, and only visible items are kept. Both factory methods feed that filtered list into
 * a new margin item and copy the priority, icon, line, document path and debugger mode onto it.
 * Subclasses check the context with ValidateContext first, since a null context is treated as not
 * made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DebuggerShared.ContextActions;
using DebuggerShared.Commands.Menus;
using DebuggerShared.QuickActions;

namespace DebuggerShared.ContextActions
{
    public class ContextActionsProvider<TContext> 
        where TContext : class
    {
        /// <summary>
        /// Builders run in the order the enumerable yields them, which sets the menu order.
        /// </summary>
        protected readonly IEnumerable<IMenuItemBuilder<TContext>> _menuItemBuilders;

        protected ContextActionsProvider(IEnumerable<IMenuItemBuilder<TContext>> menuItemBuilders)
        {
            _menuItemBuilders = menuItemBuilders;
        }

        protected IEnumerable<MenuItemViewModel> GetMenuItems(TContext context)
        {
            // The result is a deferred LINQ query, so the builders run only when the sequence is
            // enumerated, and again on each enumeration.
            return _menuItemBuilders.Select(b => b.Build(context)).Where(m => m.Visibility == Visibility.Visible);
        }

        /// <summary>Only a context that was made (not null) gets a margin item.</summary>
        protected bool ValidateContext(TContext context)
        {
            return context != null;
        }

        /// <summary>
        /// When no mode is passed, the item is offered in all modes.
        /// </summary>
        protected MarginItem CreateMarginItem(TContext context, int priority, int lineNumber, string documentFullPath, string iconUri, VisualStudioMode visualStudioMode = VisualStudioMode.All)
        {
            return new MarginItem(GetMenuItems(context))
                        {
                            Priority = priority,
                            IconUri = iconUri,
                            LineNumber = lineNumber,
                            DocumentFullPath = documentFullPath,
                            AvailableInModes = visualStudioMode
                        };
        }

        /// <summary>
        /// Same as CreateMarginItem, but builds an IconChangingMarginItem from the same filtered
        /// menu items.
        /// </summary>
        protected IconChangingMarginItem CreateIconChangingMarginItem(TContext context, int priority, int lineNumber, string documentFullPath, string iconUri, VisualStudioMode visualStudioMode = VisualStudioMode.All)
        {
            return new IconChangingMarginItem(GetMenuItems(context))
            {
                Priority = priority,
                IconUri = iconUri,
                LineNumber = lineNumber,
                DocumentFullPath = documentFullPath,
                AvailableInModes = visualStudioMode
            };
        }

    }
}
