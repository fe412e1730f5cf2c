/*
 * Defines the tip about partial LINQ results. It puts the same animation path in both image slots
 * and passes no theming manager.
 */
using System;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Discoverability
{
    public class IQueryablePartialResultsViewModel : DiscoverabilityViewModelBase
    {
        public static readonly string ViewName = "IQueryablePartialResults";

        public IQueryablePartialResultsViewModel(Action closeAction)
            : base(ViewName, Consts.ResourcesPath + "LinqDataTipIqueryablePartialResults.gif", Consts.ResourcesPath + "LinqDataTipIqueryablePartialResults.gif",
                closeAction, "Showing partial results in LINQ", null)
        {
            // Marks the tip as high, so DiscoverabilityWindow opens it at 320 by 210.
            IsHigh = true;
        }
    }
}
