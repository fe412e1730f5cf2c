/*
 * Exposes the error-reporting settings to the welcome screen. Every set writes straight through to
 * the shared settings object and saves at once, so there is no separate save step. DontShowAgain
 * clears the flag that shows the welcome screen and saves it the same way.
 */
using System.ComponentModel;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Dialogs.ErrorReportingOptions
{
    public class WelcomeWindowViewModel : INotifyPropertyChanged
    {
        private readonly ElviRioSettings _settings;
        private readonly IVsProperties _vsProperties;
        private bool? _dialogResult;

        [UsedImplicitly]
        public string ErrorReportUserEmail
        {
            get { return _settings.ErrorReportUserEmail; }
            // Saves on every set, with no equality check, so each update from the binding writes
            // the settings again.
            set
            {
                _settings.ErrorReportUserEmail = value;
                _settings.Save();
            }
        }

        [UsedImplicitly]
        public bool IsAllowedToSendErrorReports
        {
            get { return _settings.IsAllowedToSendErrorReports; }
            set
            {
                // Written and saved at once, so the consent choice is stored even if the window is
                // closed without any other action.
                _settings.IsAllowedToSendErrorReports = value;
                _settings.Save();
            }
        }


        public ICommand SaveSettingsCommand { get; private set; }

        public WelcomeWindowViewModel(ElviRioSettings settings, IVsProperties vsProperties)
        {
            _settings = settings;
            _vsProperties = vsProperties;
        }

        /// <summary>
        /// The setter is private and raises PropertyChanged, so a binding can react when this class
        /// sets a result.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set
            {
                _dialogResult = value;
                RaisePropertyChanged(GetString.Of(() => DialogResult));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public void DontShowAgain()
        {
            // Saved at once, like the other settings here, so the choice holds even if nothing
            // else saves later.
            _settings.IsShowWelcomeScreen = false;
            _settings.Save();
        }
    }
}
