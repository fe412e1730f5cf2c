/*
 * Backs the options dialog. It copies the user's edits into a separate temporary ElviRioSettings
 * through bound properties and keeps the stored ElviRioSettings.Default apart. Two tri-state
 * master switches, IsSolvaVexEnabled and IsHudEnabled, fan out to the individual feature flags
 * through those same property setters. Each flag setter in turn recomputes the SolvaVex state, so
 * the master checkbox shows checked, unchecked or mixed to match the flags. Glance mode, compare
 * tool and the tool's executable path are also edited on the temporary settings, and the commands
 * are bound here.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization;
using System.Windows.Forms;
using DebuggerShared.Visualizer.Dialogs.Options;
using System.Linq;

namespace DebuggerShared.Visualizer.Dialogs
{
    partial class OptionsViewModel : ObservableObject
    {
        /// <summary>
        /// _realSettings is the shared default instance. _tempSettings below holds the pending
        /// edits that the bound properties read and write.
        /// </summary>
        private readonly ElviRioSettings _realSettings;
        private readonly ElviRioSettings _tempSettings;
        private readonly GlanceModeSettings _tempGlanceModeSettings;
        private readonly HudOptionsViewModel _hudViewModel;

        private bool? _optionsFinishedSuccessfully;
        private ObservableCollection<string> _diffTools;
        private bool? _isHudEnabled;
        private bool? _isSolvaVexEnabled;
        private GlanceModeOptionViewModel _selectedGlanceMode;

        /// <summary>
        /// The compare tools are filled into both settings objects before GlanceModeSettings wraps
        /// the temporary one. The SolvaVex state is computed before GlanceModeOptions exists, which
        /// works because CalculateSolvaVexEnabled reads only settings.
        /// </summary>
        public OptionsViewModel(OptionsTabEnum initialTab, ICompareToolsFinder compareToolsFinder)
        {
            _realSettings = ElviRioSettings.Default;
            _tempSettings = new ElviRioSettings();
            CompareReporter.FillOptionalCompareToolsInSettings(_realSettings);
            CompareReporter.FillOptionalCompareToolsInSettings(_tempSettings);
            _tempGlanceModeSettings = new GlanceModeSettings(_tempSettings);
            InitialTab = initialTab;
            CalculateCodeAnnotationsEnabled();
            CalculateSolvaVexEnabled();
            GlanceModeOptions = new ObservableCollection<GlanceModeOptionViewModel>
            {
                new GlanceModeOptionViewModel(GlanceModeType.ShowAll, "Show values everywhere"),
                new GlanceModeOptionViewModel(GlanceModeType.ShowOne, "Show values only on yellow line"),
                new GlanceModeOptionViewModel(GlanceModeType.Hide, "Don't show values"),
            };
            // The stored glance flags pick the initial option. GlanceAll selects index 0
            // (ShowAll), GlanceCurrentLine selects index 1 (ShowOne), and anything else selects
            // index 2 (Hide). These indexes depend on the order of the list built above.
            if (_tempGlanceModeSettings.GlanceAll)
            {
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

            _hudViewModel = new HudOptionsViewModel(_tempSettings);

            OkCommand = new RelayCommand(OnOkCommand);
            BrowseCommand = new RelayCommand(Browse);
            CancelCommand = new RelayCommand(OnCancelCommand);
            ApplyCommand = new RelayCommand(OnApplyCommand);
            // CompareTool is set after the tool list, and its setter also raises DiffToolExePath,
            // so the path box shows the selected tool's path.
            _diffTools = new ObservableCollection<string>(compareToolsFinder.GetCompareTools());
            CompareTool = compareToolsFinder.GetSelectedCompareTool();
        }

        /// <summary>
        /// The chosen file becomes the executable path stored under the currently selected compare
        /// tool. Cancelling the dialog leaves the path unchanged.
        /// </summary>
        private void Browse(object o)
        {
            RaisePropertyChanged(nameof(CompareTool));
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                DiffToolExePath = openFileDialog.FileName;
            }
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
                RaisePropertyChanged(nameof(OptionsFinishedSuccessfully));
            }
        }

        /// <summary>
        /// A null value from a three-state checkbox flips the previous state instead of staying
        /// mixed. For example, mixed to null gives false only when the old state was true. Setting
        /// the same value returns early and raises nothing.
        /// </summary>
        public bool? IsSolvaVexEnabled
        {
            get { return _isSolvaVexEnabled; }
            set
            {
                if(value == _isSolvaVexEnabled)
                    return;
                RaisePropertyChanged(nameof(IsSolvaVexEnabled));
                _isSolvaVexEnabled = value ?? !_isSolvaVexEnabled;
                // Turning SolvaVex on forces glance mode to ShowAll, and turning it off forces
                // Hide. The backing field _selectedGlanceMode is written directly, and
                // SelectedGlanceMode is raised at the end.
                if (_isSolvaVexEnabled == true)
                {
                    _tempSettings.GlanceMode = (int) GlanceModeType.ShowAll;
                    _selectedGlanceMode = GlanceModeOptions.First(vm => vm.GlanceMode == GlanceModeType.ShowAll);
                }
                else
                {
                    _tempSettings.GlanceMode = (int)GlanceModeType.Hide;
                    _selectedGlanceMode = GlanceModeOptions.First(vm => vm.GlanceMode == GlanceModeType.Hide);
                }
                // The chained assignment sets IsContextActionsEnabled first and IsHudEnabled last.
                // Each setter recomputes _isSolvaVexEnabled from the settings, so the final state
                // reflects the flags rather than the value requested here.
                IsHudEnabled =
                    IsElviRioQuickWatchEnabled =
                        IsElviRioDataTipEnabled =
                            IsContextActionsEnabled = _isSolvaVexEnabled.Value;
                RaisePropertyChanged(nameof(SelectedGlanceMode));
            }
        }

        /// <summary>
        /// Yields true only when all six feature flags are on and GlanceAll is set. Yields false
        /// only when those flags are off and both glance modes are off. Any other combination
        /// yields null, shown as a mixed checkbox. For example, data tips on with everything else
        /// off gives null.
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
            RaisePropertyChanged(nameof(IsSolvaVexEnabled));
        }

        public ICommand BrowseCommand { get; set; }

        /// <summary>
        /// Each feature flag setter skips an unchanged value, writes the temporary settings,
        /// recomputes the SolvaVex state, and then raises its own change.
        /// </summary>
        public bool IsElviRioDataTipEnabled
        {
            get { return _tempSettings.IsElviRioDataTipEnabled; }
            set
            {
                if (value == _tempSettings.IsElviRioDataTipEnabled)
                    return;
                _tempSettings.IsElviRioDataTipEnabled = value;
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsElviRioDataTipEnabled));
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

                RaisePropertyChanged(nameof(IsElviRioQuickWatchEnabled));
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
                // The LINQ and foreach flags also feed the code annotation state, so both
                // recalculations run here.
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsElviRioLinqEnabled));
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
                CalculateCodeAnnotationsEnabled();
                CalculateSolvaVexEnabled();
                RaisePropertyChanged(nameof(IsForEachVisualizationEnabled));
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
                RaisePropertyChanged(nameof(IsContextActionsEnabled));
            }
        }

        /// <summary>
        /// The executable path is keyed by tool name, so switching the tool also changes which path
        /// DiffToolExePath returns. That is why both properties are raised.
        /// </summary>
        public string CompareTool
        {
            get { return _tempSettings.CompareTool; }
            set
            {
                _tempSettings.CompareTool = value;
                RaisePropertyChanged(nameof(CompareTool));
                RaisePropertyChanged(nameof(DiffToolExePath));
            }
        }
        /// <summary>
        /// Reads and writes the DiffToolNameToExePathDictionary entry for the current CompareTool.
        /// Each tool therefore keeps its own path.
        /// </summary>
        public string DiffToolExePath
        {
            get
            {
#pragma warning disable CS8603 // Possible null reference return.
                return _tempSettings.DiffToolNameToExePathDictionary[CompareTool];
#pragma warning restore CS8603 // Possible null reference return.
            }
            set
            {
                _tempSettings.DiffToolNameToExePathDictionary[CompareTool] = value;
                RaisePropertyChanged(nameof(DiffToolExePath));
            }
        }

        /// <summary>
        /// The depth, update and error-report setters have no equality check and always raise the
        /// change.
        /// </summary>
        public int SearchDepth
        {
            get { return _tempSettings.SearchDepth; }
            set
            {
                _tempSettings.SearchDepth = value;
                RaisePropertyChanged(nameof(SearchDepth));
            }
        }

        public int SnapshotDepth
        {
            get { return _tempSettings.SnapshotDepth; }
            set
            {
                _tempSettings.SnapshotDepth = value;
                RaisePropertyChanged(nameof(SnapshotDepth));
            }
        }

        public bool IsAllowAutomaticUpdates
        {
            get { return _tempSettings.IsAllowAutomaticUpdates; }
            set
            {
                _tempSettings.IsAllowAutomaticUpdates = value;
                RaisePropertyChanged(nameof(IsAllowAutomaticUpdates));
            }
        }
        public bool IsAllowedToSendErrorReports
        {
            get { return _tempSettings.IsAllowedToSendErrorReports; }
            set
            {
                _tempSettings.IsAllowedToSendErrorReports = value;
                RaisePropertyChanged(nameof(IsAllowedToSendErrorReports));
            }
        }

        public string ErrorReportUserEmail
        {
            get { return _tempSettings.ErrorReportUserEmail; }
            set
            {
                _tempSettings.ErrorReportUserEmail = value;
                RaisePropertyChanged(nameof(ErrorReportUserEmail));
            }
        }

        public OptionsTabEnum InitialTab { get; private set; }

        /// <summary>
        /// As with IsSolvaVexEnabled, a null value toggles the previous state. The resulting value
        /// is then pushed to every annotation flag through their setters.
        /// </summary>
        public bool? IsHudEnabled
        {
            get
            {
                return _isHudEnabled;
            }
            set
            {
                if(_isHudEnabled == value)
                    return;
                if (value == null)
                    _isHudEnabled = !_isHudEnabled;
                else
                    _isHudEnabled = value;
                // Every property in this chain gets _isHudEnabled.Value.
                // IsForEachVisualizationEnabled and IsElviRioLinqEnabled go through their setters,
                // which also recompute the annotation and SolvaVex states.
                IsParameterAnnotationEnabled = IsRecursionAnnotationEnabled =
                    IsExceptionAnnotationEnabled = IsForEachVisualizationEnabled = IsExceptionAnnotationEnabled =
                        IsElviRioLinqEnabled = _isHudEnabled.Value;
                RaisePropertyChanged(nameof(IsHudEnabled));
            }
        }

        public HudOptionsViewModel HudViewModel => _hudViewModel;
    }
}
