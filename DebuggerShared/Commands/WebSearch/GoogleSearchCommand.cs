/*
 * Adds a web search entry for the current query. The builder exposes a name and an icon key, and
 * GetIcon returns that same key for any context. The command is enabled only when the query has
 * non-whitespace text, and it opens the encoded search address through Process.Start.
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
    public class GoogleSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        [ImportingConstructor]
        public GoogleSearchMenuItemBuilder(GoogleSearchCommand command)
            : base(command)
        {
        }

        public override string Icon => "Google16";
        public override string Name => "Google";
        protected override string GetIcon(WebSearchContextData context)
        {
            return Icon;
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class GoogleSearchCommand : OzCommand<WebSearchContextData>
    {
        public override TelemetryAction GetTelemetryAction(WebSearchContextData context)
        {
            return TelemetryAction.FeatureGoogleSearch;
        }

        private const string url = "https://www.google.com/search?q={0}";

        protected override bool CanExecuteImpl(WebSearchContextData context)
        {
            // A null, empty or all-whitespace query leaves the entry disabled.
            return !string.IsNullOrWhiteSpace(context.Query);
        }

        protected override void ExecuteImpl(WebSearchContextData context)
        {
            // The encoded query fills the single {0} slot of the address template.
            Process.Start(string.Format(url, WebUtility.UrlEncode(context.Query)));
        }
    }
}
