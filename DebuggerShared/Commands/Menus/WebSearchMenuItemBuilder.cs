/*
 * Holds a web-search request, made of a query and a message, and an abstract builder that groups
 * the searches for one site into a submenu. Subclasses give the site's Icon and Name. Each query
 * becomes one child item, and its header shows the query's message.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Commands.Menus
{
    public class WebSearchContextData : ContextData
    {
        public WebSearchContextData(DebuggerShared.Visualizer.Factory.SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }

        public string Query { get; set; }

        public string Message { get; set; }
    }

    public abstract class WebSearchMenuItemBuilder : OzCommandMenuItemBuilder<WebSearchContextData>
    {
        protected WebSearchMenuItemBuilder(DebuggerShared.Commands.OzCommand command) : base(command)
        {
        }

        public abstract string Icon { get; }

        public abstract string Name { get; }

        /// <summary>
        /// One submenu per search site (its Name and Icon), holding one search per query.
        /// </summary>
        public MenuItemViewModel Build(IEnumerable<WebSearchContextData> queries)
        {
            // Select(Build) picks the inherited per-context Build overload, and ToList builds
            // every child at once. With no queries, the result is an empty submenu.
            return new MenuItemViewModel
            {
                Icon = Icon,
                Header = MakeHeader(Name),
                MenuItemType = MenuItemType.Submenu,
                Children = queries.Select(Build).ToList()
            };
        }

        protected override RichText GetHeader(WebSearchContextData context)
        {
            // The header shows Message, not Query, and TrimIfNeeded applies a limit of 30.
            return MakeHeader("Search {0}", false, context.Message.TrimIfNeeded(30));
        }
    }
}
