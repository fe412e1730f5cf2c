/*
 * Builds the trial reminder's content: a message for the days left, the used and unused features
 * sorted by hit count, a fixed motivation line, and a purchase command. The message and the list
 * order are fixed at construction. The in-use and not-in-use filters read current counts on each
 * access.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services.Usage;
using DebuggerShared.Services.Usage.ViewModel;
using Humanizer;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Services.Notifications
{
    internal class TrialMessageViewModel : ObservableObject
    {
        private readonly ITrialData _trialData;
        private readonly ObservableCollection<UsageStatisticViewModel> _statisticViewModels;
        private readonly string _message;
        private readonly int _remainingDays;

        public TrialMessageViewModel(ITrialData trialData, IUsageStatisticsProvider usageStatistics)
        {
            _trialData = trialData;
            // Sorted by hit count in descending order; the filtered properties keep this order.
            _statisticViewModels = new ObservableCollection<UsageStatisticViewModel>(usageStatistics.UsageStatistics.OrderByDescending(statistic => statistic.HitCount).Select(statistic => new UsageStatisticViewModel(statistic)));
            // For example, 30 total days on day 16 leaves 14, which selects the halfway message.
            _remainingDays = trialData.TotalDaysInTrial - trialData.DayInTrial;
            _message = CreateMessage();
        }

        string CreateMessage()
        {
            // The fixed cases come first, so 1, 2, 3, or 14 to 16 days left pick their message
            // even when IsExpired is set.
            switch (_remainingDays)
            {
                case 1:
                    return "Your SolvaVex trial expires tomorrow!";
                case 2:
                case 3:
                    return $"Only {_remainingDays} more days left in your SolvaVex trial!";
                case 14:
                case 15:
                case 16:
                    return $"You are halfway through your SolvaVex trial!";
                default:
                    // Zero or negative days, as when DayInTrial passes TotalDaysInTrial, also
                    // count as expired.
                    if (_trialData.IsExpired || _remainingDays <= 0)
                    {
                        return $"Your trial had expired. Please register SolvaVex!";
                    }
                    // ToQuantity prefixes the count and pluralizes the word when the count is not
                    // 1, so 5 days left gives a phrase for 5 days.
                    return $"Your trial expires in {"day".Humanize().ToQuantity(_remainingDays)}!";
            }
        }

        public ObservableCollection<UsageStatisticViewModel> FeaturesInUse
        {
            // Builds a new collection on every read, holding the statistics with at least one hit.
            get { return new ObservableCollection<UsageStatisticViewModel>(_statisticViewModels.Where(vm => vm.HitCount > 0)); }
        }
        public ObservableCollection<UsageStatisticViewModel> FeaturesNotInUse
        {
            get { return new ObservableCollection<UsageStatisticViewModel>(_statisticViewModels.Where(vm => vm.HitCount == 0)); }
        }
        public string Message
        {
            get { return _message; }
        }

        public string MotivationText
        {
            get { return GetMotivationText(); }
        }

        private string GetMotivationText()
        {
            return "If you have enjoyed SolvaVex, please consider purchasing a license.";
        }

        public ICommand GoToPurchaseCommand
        {
            get
            {
                // A new command is created on each read.
                return new RelayCommand(o => UrlNavigator.GoToUrl(Consts.PurchaseUrl.ToString()), null);
            }
        }
    }
}
