/*
 * Backs a message box that can offer a "don't show again" check box tied to a boolean setting.
 * When a setting name is given, the constructor checks up front that the setting exists and holds
 * a bool, so later reads can cast without checking, and it keeps the name only if that check
 * passes. DontShowAgain then reads the setting, and on assignment writes it and saves the provider
 * at once; an empty name turns both into no-ops and makes IsDontShowAgainVisible report false.
 */
using System;
using System.Configuration;
using JetBrains.Annotations;

namespace SolvaVex.Infrastructure.Common.UI
{
    public class SolvaVexMessageBoxViewModel
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly String _dontShowAgainSetting;

        public SolvaVexMessageBoxViewModel(ISettingsProvider settingsProvider, String title, String text, String dontShowAgainSetting, [CanBeNull] String dontShowAgainTextMessage = null,  Boolean isHtml = false)
        {
            _settingsProvider = settingsProvider;
            Title = title;
            Text = text;
            IsHtmlContent = isHtml;
            DontShowAgainTextMessage = dontShowAgainTextMessage ?? "Don't show this message again";

            if (!string.IsNullOrEmpty(dontShowAgainSetting))
            {
                try
                {
                    // A missing setting is rethrown with its name in the message and the original
                    // exception as inner exception; the InvalidOperationException for a non-bool
                    // value is not caught here and reaches the caller.
                    var setting = settingsProvider[dontShowAgainSetting];
                    if (!(setting is Boolean))
                    {
                        throw new System.InvalidOperationException(string.Format("Setting '{0}' is expected to be bool, yet it is: {1}", dontShowAgainSetting, setting.GetType().FullName ));
                    }
                }
                catch (SettingsPropertyNotFoundException exception)
                {
                    throw new SettingsPropertyNotFoundException(String.Format("Setting doesn't exist: {0}", dontShowAgainSetting), exception);
                }
                
                _dontShowAgainSetting = dontShowAgainSetting;
            }
        }

        public bool DontShowAgain
        {
            get
            {
                if (string.IsNullOrEmpty(_dontShowAgainSetting))
                {
                    // THIS SHOULD NEVER HAPPEN SINCE THE VIEW IS SUPPOSED TO HIDE IT
                    return false;
                }

                // Unboxing cast, valid because the constructor confirmed that the setting holds a
                // bool.
                return (Boolean) _settingsProvider[_dontShowAgainSetting];
            }
            set
            {
                if (string.IsNullOrEmpty(_dontShowAgainSetting))
                {
                    // THIS SHOULD NEVER HAPPEN SINCE THE VIEW IS SUPPOSED TO HIDE IT
                    return;
                }

                _settingsProvider[_dontShowAgainSetting] = value;
                // Saved on every assignment, so the choice is stored right away rather than at a
                // later save.
                _settingsProvider.Save();
            }
        }

        /// <summary>
        /// Typed as object and returns a boxed bool, true exactly when a setting name was accepted.
        /// </summary>
        public object IsDontShowAgainVisible
        {
            get
            {
                if (string.IsNullOrEmpty(_dontShowAgainSetting))
                {
                    return false;
                }

                return true;
            }
        }

        public String Text { get; private set; }
        public Boolean IsHtmlContent { get; private set; }
        public String Title { get; private set; }
        public String DontShowAgainTextMessage { get; private set; }
        
    }
}
