/*
 * Offers one web-search menu item per search service, and every item is built from the same
 * queries.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.WebSearch;

namespace DebuggerShared.Commands.Menus
{
    using System;
    using DebuggerShared.Services.ErrorNotification;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class SearchMenuFactory : MenuFactory<WebSearchContextData>
    {
        /// <summary>
        /// Holds four builders, and their list order is the order the items appear in.
        /// </summary>
        readonly List<WebSearchMenuItemBuilder> _menuItemBuilders;

        [ImportingConstructor]
        public SearchMenuFactory(GoogleSearchMenuItemBuilder googleSearch,
            StackOverflowSearchMenuItemBuilder stackOverflowSearch,
            MsdnSearchMenuItemBuilder msdnSearch,
            BingSearchMenuItemBuilder bingSearch)
        {
            try
            {
                _menuItemBuilders = new List<WebSearchMenuItemBuilder> { googleSearch, stackOverflowSearch, msdnSearch, bingSearch };
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public IEnumerable<MenuItemViewModel> GetMenuItems(IEnumerable<WebSearchContextData> queries)
        {
            // Each builder receives the whole query sequence, not a single query. Select is lazy,
            // so the items are rebuilt on every enumeration. An empty query sequence still yields
            // four items, and each builder decides what to do with it.
            return _menuItemBuilders.Select(menuItemBuilder => menuItemBuilder.Build(queries));
        }
    }
}
