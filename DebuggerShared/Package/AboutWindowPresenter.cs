/*
 * Opens the about window and the trial notification window, giving each new window the trial data
 * and usage statistics that MEF injects once into this shared presenter. Both show methods queue
 * the window creation on the calling thread's dispatcher, so they return before any window
 * appears.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Notifications;
using DebuggerShared.Services.Usage;
using DebuggerShared.Visualizer.Dialogs;
using Microsoft.VisualStudio.Shell;
using Action = System.Action;

namespace DebuggerShared.Package
{
    /// <summary>
    /// Presents AboutWindow.
    /// </summary>
    [Export(typeof (IAboutWindowPresenter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AboutWindowPresenter : IAboutWindowPresenter
    {
        private readonly ITrialData _trialData;
        private readonly IUsageStatisticsProvider _usageStatisticsProvider;

        /// <summary>
        /// Both imports set AllowDefault = false, so MEF fails composition instead of passing null
        /// when either export is missing.
        /// </summary>
        [ImportingConstructor]
        public AboutWindowPresenter([Import(AllowDefault = false)] ITrialData licenseAndTrialData,
                                    [Import(AllowDefault = false)] IUsageStatisticsProvider usageStatisticsProvider)
        {
            try
            {
                _trialData = licenseAndTrialData;
                _usageStatisticsProvider = usageStatisticsProvider;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void ShowAboutWindow()
        {
            // The lambda runs later, at Normal priority, on the dispatcher of the thread that
            // called this method. Each call builds a new AboutWindow and opens it with ShowModal.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new Action(() => new AboutWindow(_trialData, _usageStatisticsProvider).ShowModal()));
        }

        public void ShowTrialWindow()
        {
            // This uses the same deferred pattern, but the trial window wraps a fresh
            // TrialMessageViewModel and is opened with Show rather than ShowModal.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new Action(() => new TrialNotificationWindow(new TrialMessageViewModel(_trialData, _usageStatisticsProvider)).Show()));
        }
    }
}
