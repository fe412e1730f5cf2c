/*
 * Read-only view wrapper that exposes one usage statistic's count, names, icon, and help link to
 * bindings.
 */
using System.ComponentModel.Composition;
using Humanizer;

namespace DebuggerShared.Services.Usage.ViewModel
{
    public class UsageStatisticViewModel : ObservableObject
    {
        private readonly IUsageStatistic _usageStatistic;

        public UsageStatisticViewModel(IUsageStatistic usageStatistic)
        {
            _usageStatistic = usageStatistic;
        }

        public int HitCount
        {
            get { return _usageStatistic.HitCount; }
        }

        public string Subject
        {
            // The noun follows the count. With HitCount 1 a Subject of value stays the lowercase
            // singular value; with 0 or 3 hits it becomes values.
            get { return _usageStatistic.HitCount == 1 ? _usageStatistic.Subject.Humanize(LetterCasing.LowerCase).Singularize(false) : _usageStatistic.Subject.Humanize(LetterCasing.LowerCase).Pluralize(false); }
        }

        //Creating the property because the binding a property inside binding is a binding not resolved in virtualized grid
        public string ClickableName
        {
            // Returns the statistic's ToString, which in the concrete statistics is a verb phrase
            // such as Compared.
            get { return _usageStatistic.ToString(); }
        }
        
        public string FeatureName
        {
            get { return _usageStatistic.Feature; }
        }

        public string HelpUrl
        {
            get { return _usageStatistic.HelpUrl; }
        }

        public string Icon
        {
            get { return _usageStatistic.Icon; }
        }
    }
}
