/*
 * Opens a web search for the current query from a menu entry. The builder names the entry and its
 * icon. The command is enabled only for a non-blank query, URL-encodes that query into a search
 * address and passes the address to Process.Start.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Net;
using DebuggerShared.Commands.Menus;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.WebSearch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BingSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        [ImportingConstructor]
        public BingSearchMenuItemBuilder(BingSearchCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(WebSearchContextData context)
        {
            return Icon;
        }

        public override string Icon => "b16";
        public override string Name => "Bing";
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BingSearchCommand : OzCommand<WebSearchContextData>
    {
        public override TelemetryAction GetTelemetryAction(WebSearchContextData context)
        {
            return TelemetryAction.FeatureBingSearch;
        }

        private const string url = "https://bing.com/search?q={0}";

        protected override bool CanExecuteImpl(WebSearchContextData context)
        {
            return !string.IsNullOrWhiteSpace(context.Query);
        }

        protected override void ExecuteImpl(WebSearchContextData context)
        {
            // UrlEncode turns spaces into + and escapes reserved characters, so a query such as
            // a&b stays a single parameter.
            Process.Start(string.Format(url, WebUtility.UrlEncode(context.Query)));
        }
    }
}
