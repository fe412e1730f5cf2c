/*
 * Backs the options dialog with a view model that edits a separate working settings object and
 * copies it onto the real settings only when OK or Apply runs. Each feature flag is a property
 * over that working copy, and setters for grouped features recompute two three-state master
 * switches, one for the code annotation group and one for everything, where null means the group
 * is mixed. Setting a master switch writes every member of its group, and the everything switch
 * also sets the inline value display mode and the annotation switch, so one click cascades through
 * the other setters. GlanceModeOptionViewModel pairs each display mode with its label for the
 * selection list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.VisualStudio.Shell.Interop;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Dialogs.Options;

namespace DebuggerShared.Visualizer.Dialogs
{
    /// <summary>
    /// Immutable pairing of one inline value display mode with the label shown for it, both fixed
    /// in the constructor.
    /// </summary>
    public class GlanceModeOptionViewModel : global::DebuggerShared.Services.ObservableObject
    {
        public GlanceModeOptionViewModel(StatementsVisualization.GlanceModeType glanceMode, string display)
        {
            GlanceMode = glanceMode;
            Display = display;
        }

        public StatementsVisualization.GlanceModeType GlanceMode { get; }
        public string Display { get; }
    }

    class LiteOptionsViewModel : global::DebuggerShared.Services.ObservableObject
    {
        /// <summary>
        /// Persisted settings object; only CopySettings in the OK and Apply handlers writes to it.
        /// </summary>
        private readonly ElviRioSettings _realSettings;
        /// <summary>
        /// Working copy that every property setter edits, so Cancel drops changes simply by never
        /// copying them across.
        /// </summary>
        private readonly ElviRioSettings _tempSettings;
        /// <summary>
        /// Constructed over the working copy; its GlanceAll and GlanceCurrentLine flags drive both
        /// the initial selection and the everything switch.
        /// </summary>
        private readonly StatementsVisualization.GlanceModeSettings _tempGlanceModeSettings;

        private readonly HudOptionsViewModel _hudViewModel;

        /// <summary>
        /// Null until the dialog is finished; Cancel sets false, a successful OK sets true, and
        /// Apply leaves it alone.
        /// </summary>
        private bool? _optionsFinishedSuccessfully;
        /// <summary>
        /// Three-state summary of the annotation group, kept by CalculateCodeAnnotationsEnabled.
        /// </summary>
        private bool? _isHudEnabled;
        /// <summary>
        /// Three-state summary of all features plus the display mode, kept by
        /// CalculateSolvaVexEnabled.
        /// </summary>
        private bool? _isSolvaVexEnabled;
        private GlanceModeOptionViewModel _selectedGlanceMode;

        /// <summary>
        /// Both master switches are computed from the working copy first; the display mode
        /// selection is then picked from it, ShowAll if GlanceAll, else ShowOne if
        /// GlanceCurrentLine, else Hide.
        /// </summary>
        public LiteOptionsViewModel(ElviRioSettings settings, OptionsTabEnum initialTab)
        {
            _realSettings = settings;
            _tempSettings = new ElviRioSettings();
            CopySettings(_realSettings, _tempSettings);
            _tempGlanceModeSettings = new StatementsVisualization.GlanceModeSettings(_tempSettings);

            InitialTab = initialTab;

            CalculateCodeAnnotationsEnabled();
            CalculateSolvaVexEnabled();

            // The order ShowAll, ShowOne, Hide matters because the selection below picks entries
            // by index 0, 1 and 2.
            GlanceModeOptions = new System.Collections.ObjectModel.ObservableCollection<GlanceModeOptionViewModel>
            {
                new GlanceModeOptionViewModel(StatementsVisualization.GlanceModeType.ShowAll,
                                              "Show values everywhere"),
                new GlanceModeOptionViewModel(StatementsVisualization.GlanceModeType.ShowOne,
                                              "Show values only on yellow line"),
                new GlanceModeOptionViewModel(StatementsVisualization.GlanceModeType.Hide,
                                              "Don't show values")
            };

            if (_tempGlanceModeSettings.GlanceAll)
            {
                // Assigned through the property rather than the field, so a change runs the same
                // write-back and recalculation as a user selection.
                SelectedGlanceMode = GlanceModeOptions[0];
            }
            else if (_tempGlanceModeSettings.GlanceCurrentLine)
            {
                SelectedGlanceMode = GlanceModeOptions[1];
            }
            else
            {
                SelectedGlanceMode = GlanceModeOptions[2];
            }

            // Handed the same working settings object, so whatever it changes is committed or
            // dropped together with the rest of the dialog.
            _hudViewModel = new HudOptionsViewModel(_tempSettings);

            OkCommand = new RelayCommand(OnOkCommand);
            CancelCommand = new RelayCommand(OnCancelCommand);
            ApplyCommand = new RelayCommand(OnApplyCommand);
        }

        public ICommand CancelCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
        public ICommand ApplyCommand { get; private set; }

        public bool? OptionsFinishedSuccessfully
        {
            get => _optionsFinishedSuccessfully;
            private set
            {
                _optionsFinishedSuccessfully = value;
                RaisePropertyChanged(() => OptionsFinishedSuccessfully);
            }
        }

        /// <summary>
        /// Everything switch for a three-state control. A null from the control flips the stored
        /// value, so stored true with incoming null becomes false.
        /// </summary>
        public bool? IsSolvaVexEnabled
        {
            get { return _isSolvaVexEnabled; }
            set
            {
                if (_isSolvaVexEnabled != value)
                {
                    RaisePropertyChanged(() => IsSolvaVexEnabled);
                    if (value == null)
                    {   //switching from Indeterminate to stable True/False
                        _isSolvaVexEnabled = _isSolvaVexEnabled == null ? (bool?)null : !_isSolvaVexEnabled;
                    }
                    else
                    {
                        _isSolvaVexEnabled = value;
                    }
                    // The display mode is written before the feature cascade below, so the
                    // recalculations those setters run already see the new mode.
                    if (_isSolvaVexEnabled == true)
                    {
                        _tempSettings.GlanceMode = (int)StatementsVisualization.GlanceModeType.ShowAll;
                        // Writes the field, not the property, so the selection setter's own
                        // recalculation does not run here; the change is announced by the
                        // notification at the end.
                        _selectedGlanceMode = GlanceModeOptions.First(vm => vm.GlanceMode == StatementsVisualization.GlanceModeType.ShowAll);
                    }
                    else
                    {
                        _tempSettings.GlanceMode = (int)StatementsVisualization.GlanceModeType.Hide;
                        _selectedGlanceMode = GlanceModeOptions.First(vm => vm.GlanceMode == StatementsVisualization.GlanceModeType.Hide);
                    }

                    // The right-hand value is read once before any setter runs, so every target
                    // gets the same bool even though each of these setters recomputes
                    // _isSolvaVexEnabled from the settings as it goes.
                    IsHudEnabled = IsElviRioQuickWatchEnabled = IsElviRioDataTipEnabled = IsContextActionsEnabled = _isSolvaVexEnabled.Value;

                    RaisePropertyChanged("SelectedGlanceMode");
                }
            }
        }

        /// <summary>
        /// True needs QuickWatch, DataTip, context actions, LINQ, foreach and parameter annotations
        /// all on plus GlanceAll; false needs all six off with neither GlanceAll nor
        /// GlanceCurrentLine; anything else is null. For example, all six on with GlanceCurrentLine
        /// but not GlanceAll gives null. Recursion and exception annotations play no part.
        /// </summary>
        private void CalculateSolvaVexEnabled()
        {
            if (_tempSettings.IsElviRioQuickWatchEnabled &&
                _tempSettings.IsElviRioDataTipEnabled &&
                _tempSettings.IsContextActionsEnabled &&
                _tempSettings.IsElviRioLinqEnabled &&
                _tempSettings.IsForEachVisualizationEnabled &&
                _tempSettings.IsParameterAnnotationVisualizationEnabled &&
                _tempGlanceModeSettings.GlanceAll)
            {
                _isSolvaVexEnabled = true;
            }
            else if (!_tempSettings.IsElviRioQuickWatchEnabled &&
                     !_tempSettings.IsElviRioDataTipEnabled &&
                     !_tempSettings.IsContextActionsEnabled &&
                     !_tempSettings.IsElviRioLinqEnabled &&
                     !_tempSettings.IsForEachVisualizationEnabled &&
                     !_tempGlanceModeSettings.GlanceAll &&
                     !_tempGlanceModeSettings.GlanceCurrentLine &&
                     !_tempSettings.IsParameterAnnotationVisualizationEnabled)
            {
                _isSolvaVexEnabled = false;
            }
            else
            {
                _isSolvaVexEnabled = null;
            }
            // Writes the field and only notifies, so a recalculation never re-enters the switch's
            // setter and its cascade.
            RaisePropertyChanged(() => IsSolvaVexEnabled);
        }

        public ICommand BrowseCommand { get; set; }



        public bool IsElviRioDataTipEnabled
        {
            get { return _tempSettings.IsElviRioDataTipEnabled; }
            set
            {
                // Unchanged values return early, so a master switch cascade does not recompute or
                // notify for features already in the target state.
                if (value == _tempSettings.IsElviRioDataTipEnabled)
                    return;

                _tempSettings.IsElviRioDataTipEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(() => IsElviRioDataTipEnabled);
            }
        }


        public bool IsElviRioQuickWatchEnabled
        {
            get { return _tempSettings.IsElviRioQuickWatchEnabled; }
            set
            {
                if (value == _tempSettings.IsElviRioQuickWatchEnabled)
                    return;

                _tempSettings.IsElviRioQuickWatchEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(() => IsElviRioQuickWatchEnabled);
            }
        }

        public bool IsElviRioLinqEnabled
        {
            get { return _tempSettings.IsElviRioLinqEnabled; }
            set
            {
                if (value == _tempSettings.IsElviRioLinqEnabled)
                    return;

                _tempSettings.IsElviRioLinqEnabled = value;
                // LINQ belongs to both groups, so both switches are recomputed.
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(() => IsElviRioLinqEnabled);
            }
        }

        public bool IsForEachVisualizationEnabled
        {
            get { return _tempSettings.IsForEachVisualizationEnabled; }
            set
            {
                if (_tempSettings.IsForEachVisualizationEnabled == value)
                    return;

                _tempSettings.IsForEachVisualizationEnabled = value;
                // Foreach also belongs to both groups.
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(() => IsForEachVisualizationEnabled);
            }
        }

        public bool IsContextActionsEnabled
        {
            get { return _tempSettings.IsContextActionsEnabled; }
            set
            {
                if (_tempSettings.IsContextActionsEnabled == value)
                    return;

                _tempSettings.IsContextActionsEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(() => IsContextActionsEnabled);
            }
        }

        public int SearchDepth
        {
            get { return _tempSettings.SearchDepth; }
            // No bounds are checked here; the value goes straight into the working copy and is
            // announced even when unchanged.
            set
            {
                _tempSettings.SearchDepth = value;
                RaisePropertyChanged(() => SearchDepth);
            }
        }

        public int SnapshotDepth
        {
            get { return _tempSettings.SnapshotDepth; }
            set
            {
                _tempSettings.SnapshotDepth = value;
                RaisePropertyChanged(() => SnapshotDepth);
            }
        }

        public bool IsAllowAutomaticUpdates
        {
            get
            {
                return _tempSettings.IsAllowAutomaticUpdates;
            }
            set
            {
                _tempSettings.IsAllowAutomaticUpdates = value;
                RaisePropertyChanged(() => IsAllowAutomaticUpdates);
            }

        }

        public bool IsAllowedToSendErrorReports
        {
            get
            {
                return _tempSettings.IsAllowedToSendErrorReports;
            }
            set
            {
                _tempSettings.IsAllowedToSendErrorReports = value;
                RaisePropertyChanged(() => IsAllowedToSendErrorReports);
            }

        }

        public string ErrorReportUserEmail
        {
            get
            {
                return _tempSettings.ErrorReportUserEmail;
            }
            set
            {
                _tempSettings.ErrorReportUserEmail = value;
                RaisePropertyChanged(() => ErrorReportUserEmail);
            }
        }

        public OptionsTabEnum InitialTab { get; private set; }

        /// <summary>
        /// Annotation switch for a three-state control; a null from the control flips the stored
        /// value, so stored false becomes true.
        /// </summary>
        public bool? IsHudEnabled
        {
            get { return _isHudEnabled; }
            set
            {
                if (_isHudEnabled != value)
                {
                    if (value == null)
                    {   //switching from Indeterminate to stable True/False
                        _isHudEnabled = !_isHudEnabled.Value;
                    }
                    else
                    {
                        _isHudEnabled = value;
                    }

                    // The chosen bool goes to parameter, recursion, exception, foreach and LINQ
                    // setters; those in the annotation group recompute _isHudEnabled as they run.
                    IsParameterAnnotationEnabled =
                        IsRecursionAnnotationEnabled =
                        IsExceptionAnnotationEnabled =
                        IsForEachVisualizationEnabled =
                        IsExceptionAnnotationEnabled =
                        IsElviRioLinqEnabled =
                        _isHudEnabled.Value;

					RaisePropertyChanged("IsHudEnabled");
                }
            }
        }

        /// <summary>
        /// Reads only foreach, parameter annotations and LINQ: all on gives true, all off false,
        /// any mix null, so foreach and LINQ on with parameter annotations off gives null.
        /// Recursion and exception annotations are set by the switch but never read here.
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
            RaisePropertyChanged("IsHudEnabled");
        }

        public bool IsParameterAnnotationEnabled
        {
            get { return _tempSettings.IsParameterAnnotationVisualizationEnabled; }
            set
            {
                if (IsParameterAnnotationEnabled == value)
                {
                    return;
                }

                _tempSettings.IsParameterAnnotationVisualizationEnabled = value;

                // Parameter annotations belong to both groups, so both switches are recomputed.
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged("IsParameterAnnotationEnabled");
            }
        }

        public bool IsRecursionAnnotationEnabled
        {
            get { return _tempSettings.IsRecursionAnnotationEnabled; }
            set
            {
                if (IsRecursionAnnotationEnabled == value)
                {
                    return;
                }

                // Recursion annotations sit outside both three-state groups, so no recalculation
                // follows.
                _tempSettings.IsRecursionAnnotationEnabled = value;
                RaisePropertyChanged("IsRecursionAnnotationEnabled");
            }
        }

        public bool IsExceptionAnnotationEnabled
        {
            get { return _tempSettings.IsExceptionAnnotationEnabled; }
            set
            {
                if (IsExceptionAnnotationEnabled == value)
                {
                    return;
                }

                _tempSettings.IsExceptionAnnotationEnabled = value;
                RaisePropertyChanged("IsExceptionAnnotationEnabled");
            }
        }

        public bool SimplifyBoxesShouldBeAboveLine
        {
            get { return _tempSettings.SimplifyBoxesShouldBeAboveLine; }
            set
            {
                if (SimplifyBoxesShouldBeAboveLine == value)
                {
                    return;
                }

                _tempSettings.SimplifyBoxesShouldBeAboveLine = value;
                RaisePropertyChanged("SimplifyBoxesShouldBeAboveLine");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<GlanceModeOptionViewModel> GlanceModeOptions { get; }

        public GlanceModeOptionViewModel SelectedGlanceMode
        {
            get { return _selectedGlanceMode; }
            set
            {
                // Only a change reported by Set writes the mode into the working copy and
                // recomputes the everything switch.
                if (Set(ref _selectedGlanceMode, value))
                {
                    _tempSettings.GlanceMode = (int)_selectedGlanceMode.GlanceMode;
                    CalculateSolvaVexEnabled();
                }
            }
        }

        public HudOptionsViewModel HudViewModel => _hudViewModel;

        /// <summary>
        /// Copies every property in the source's settings collection by name through the indexer,
        /// so any setting defined on the class is carried over without being listed here.
        /// </summary>
        private static void CopySettings(ElviRioSettings sourceSettings, ElviRioSettings targetSettings)
        {
            foreach (System.Configuration.SettingsProperty property in sourceSettings.Properties)
            {
                targetSettings[property.Name] = sourceSettings[property.Name];
            }
        }

        /// <summary>
        /// Copies nothing, so the edits left in the working copy are never committed.
        /// </summary>
        private void OnCancelCommand(object obj)
        {
            OptionsFinishedSuccessfully = false;
        }

        /// <summary>
        /// The success flag is set only after copy and save both complete; on an exception it is
        /// logged and the flag keeps its earlier value.
        /// </summary>
        private void OnOkCommand(object obj)
        {
            try
            {
                CopySettings(_tempSettings, _realSettings);
                _realSettings.Save();

                OptionsFinishedSuccessfully = true;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        /// <summary>
        /// Commits like OK but leaves OptionsFinishedSuccessfully untouched, so the working copy
        /// stays live and a later OK copies it again.
        /// </summary>
        private void OnApplyCommand(object obj)
        {
            try
            {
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
