/*
 * Provides a menu entry and command that search the web for the query carried in
 * WebSearchContextData. MEF shares one instance of each. The builder's icon and name come from
 * constant properties. The command formats the URL-encoded query into its address template and
 * passes the result to Process.Start.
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
    public class MsdnSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        [ImportingConstructor]
        public MsdnSearchMenuItemBuilder(MsdnSearchCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(WebSearchContextData context)
        {
            return Icon;
        }

        public override string Icon => "MSDN16";
        public override string Name => "MSDN";
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class MsdnSearchCommand : OzCommand<WebSearchContextData>
    {
        public override TelemetryAction GetTelemetryAction(WebSearchContextData context)
        {
            return TelemetryAction.FeatureMsdnSearch;
        }

        private const string url = "https://social.msdn.microsoft.com/search?query={0}";

        protected override bool CanExecuteImpl(WebSearchContextData context)
        {
            // A null, empty or blank query disables the command.
            return !string.IsNullOrWhiteSpace(context.Query);
        }

        protected override void ExecuteImpl(WebSearchContextData context)
        {
            // Encoding comes before formatting, so spaces, & or # in the query cannot break the
            // address.
            Process.Start(string.Format(url, WebUtility.UrlEncode(context.Query)));
        }
    }
}
