/*
 * Provides the option properties and dialog commands that edit a working settings object,
 * _tempSettings, and later commit it to _realSettings. Each bool property reads and writes
 * _tempSettings directly. Changing the parameter-annotation flag recomputes the combined value
 * _isHudEnabled. OK and Apply copy the working values into the real settings and save them. Cancel
 * only records an unsuccessful outcome, so _realSettings is left untouched. Errors while copying
 * or saving are logged rather than rethrown.
 */
using DebuggerShared.Commands.Compare;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization;
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Windows.Forms;

namespace DebuggerShared.Visualizer.Dialogs
{
    partial class OptionsViewModel
    {
        /// <summary>
        /// Folds three flags into one nullable value. All on gives true and all off gives false.
        /// Any mix, such as ForEach on with the other two off, gives null. The notification is
        /// raised even when the result is unchanged.
        /// </summary>
        private void CalculateCodeAnnotationsEnabled()
        {
            if (_tempSettings.IsForEachVisualizationEnabled &&
                _tempSettings.IsParameterAnnotationVisualizationEnabled &&
                _tempSettings.IsElviRioLinqEnabled)
            {
                _isHudEnabled = true;
            }
            else if (!_tempSettings.IsForEachVisualizationEnabled &&
                     !_tempSettings.IsParameterAnnotationVisualizationEnabled &&
                     !_tempSettings.IsElviRioLinqEnabled)
            {
                _isHudEnabled = false;
            }
            else
            {
                _isHudEnabled = null;
            }

            RaisePropertyChanged(nameof(IsHudEnabled));
        }

        public bool IsParameterAnnotationEnabled
        {
            get { return _tempSettings.IsParameterAnnotationVisualizationEnabled;}
            set
            {
                // Returning early on an unchanged value skips both recalculations and the
                // notification.
                if(IsParameterAnnotationEnabled == value)
                    return;
                _tempSettings.IsParameterAnnotationVisualizationEnabled = value;
                // The flag is stored first so the recalculations see the new value.
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsParameterAnnotationEnabled));
            }
        }
        
        public bool IsRecursionAnnotationEnabled
        {
            get { return _tempSettings.IsRecursionAnnotationEnabled; }
            set
            {
                if (IsRecursionAnnotationEnabled == value)
                    return;
                _tempSettings.IsRecursionAnnotationEnabled = value;
                RaisePropertyChanged(nameof(IsRecursionAnnotationEnabled));
            }
        }
        
        public bool IsExceptionAnnotationEnabled
        {
            get { return _tempSettings.IsExceptionAnnotationEnabled; }
            set
            {
                if (IsExceptionAnnotationEnabled == value)
                    return;
                _tempSettings.IsExceptionAnnotationEnabled = value;
                RaisePropertyChanged(nameof(IsExceptionAnnotationEnabled));
            }
        }

        public bool SimplifyBoxesShouldBeAboveLine
        {
            get { return _tempSettings.SimplifyBoxesShouldBeAboveLine; }
            set
            {
                if (SimplifyBoxesShouldBeAboveLine == value)
                    return;
                _tempSettings.SimplifyBoxesShouldBeAboveLine = value;
                RaisePropertyChanged(nameof(SimplifyBoxesShouldBeAboveLine));
            }
        }

        public ObservableCollection<string> DiffTools
        {
            get { return _diffTools; }
            // Unlike the bool setters, this raises a notification even when the same collection is
            // assigned again.
            set { _diffTools = value; RaisePropertyChanged("DiffTools"); }
        }

        public ObservableCollection<GlanceModeOptionViewModel> GlanceModeOptions { get; }

        public GlanceModeOptionViewModel SelectedGlanceMode
        {
            get { return _selectedGlanceMode; }
            set
            {
                // The working settings and the dependent recalculation are updated only when Set
                // returns true. The enum is stored as its int value.
                if (Set(ref _selectedGlanceMode, value, nameof(SelectedGlanceMode)))
                {
                    _tempSettings.GlanceMode = (int)_selectedGlanceMode.GlanceMode;
                    CalculateSolvaVexEnabled();
                }
            }
        }

        private static void CopySettings(ElviRioSettings sourceSettings, ElviRioSettings targetSettings)
        {
            // Values are copied by property name, so each listed property except the one excluded
            // below ends up matching the source.
            foreach (SettingsProperty prop in sourceSettings.Properties)
            {
                // The custom expressions stay the settings' own: the rows shown hold them and save their edits through them.
                if (prop.Name != nameof(ElviRioSettings.CustomExpressions))
                    targetSettings[prop.Name] = sourceSettings[prop.Name];
            }
        }

        private void OnCancelCommand(object obj)
        {
            OptionsFinishedSuccessfully = false;
        }

        private void OnOkCommand(object obj)
        {
            try
            {
                // Copying happens before saving so the saved settings hold the dialog's edits. If
                // either step throws, OptionsFinishedSuccessfully is not set to true.
                CopySettings(_tempSettings, _realSettings);
                _realSettings.Save();
                OptionsFinishedSuccessfully = true;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        private void OnApplyCommand(object obj)
        {
            try
            {
                // This is the same commit as OK, but the outcome flag is left alone, so editing
                // can go on and be applied again.
                CopySettings(_tempSettings, _realSettings);
                _realSettings.Save();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }
    }
}
