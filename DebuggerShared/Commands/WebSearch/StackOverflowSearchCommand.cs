/*
 * Defines a web search entry. The builder gives the menu its name and icon, and the command,
 * exported as a shared MEF part, opens a search for the context's query. It is enabled only when
 * the query has some non-whitespace text, and running it URL-encodes the query into the address
 * template and launches the result with Process.Start.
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
    public class StackOverflowSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        [ImportingConstructor]
        public StackOverflowSearchMenuItemBuilder(StackOverflowSearchCommand command)
            : base(command)
        {
        }

        public override string Icon => "StackOverflow16";
        public override string Name => "StackOverflow";

        protected override string GetIcon(WebSearchContextData context)
        {
            return Icon;
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class StackOverflowSearchCommand : OzCommand<WebSearchContextData>
    {
        public override TelemetryAction GetTelemetryAction(WebSearchContextData context)
        {
            return TelemetryAction.FeatureStackOverflowSearch;
        }
        private const string url = "https://stackoverflow.com/search?q={0}";


        protected override bool CanExecuteImpl(WebSearchContextData context)
        {
            return !string.IsNullOrWhiteSpace(context.Query);
        }

        protected override void ExecuteImpl(WebSearchContextData context)
        {
            // For the query list sort, UrlEncode yields list+sort, which replaces {0} in the
            // template.
            Process.Start(string.Format(url, WebUtility.UrlEncode(context.Query)));
        }
    }
}
