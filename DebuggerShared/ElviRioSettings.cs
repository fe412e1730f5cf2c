namespace DebuggerShared
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Windows;
    using DataValueSharedInterfaces;
    using Discoverability;
    using Commands.Compare;
    using Services.Usage.Backend;
    using Visualizer.WatchTree.Model;
    using Visualizer.WatchTree.UI;
    using SolvaVex.Infrastructure.Common.Services;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.0.0.0")]
    public sealed class ElviRioSettings : ApplicationSettingsBase
    {
        internal static bool DontSaveSettingsFile = false;
        private readonly Mutex _settingsFileMutex;

        internal bool SettingsSaved { get; set; }

        static ElviRioSettings defaultInstance = ((ElviRioSettings)(Synchronized(new ElviRioSettings())));

        public ElviRioSettings()
        {
            _settingsFileMutex = new Mutex(false, "SolvaVex Settings");
            if (SavedValues == null)
                SavedValues = new List<SavedValueUniques>();
            if (StarredItems == null)
                StarredItems = new StarredExpressionIDsByTypeFullName();
            if (DiscoverabilityWindowShouldNotShowAgainDictionary == null)
                DiscoverabilityWindowShouldNotShowAgainDictionary =
                    new ViewNameToSholdShowAgainDictionary();
            if (DiffToolNameToExePathDictionary == null)
                DiffToolNameToExePathDictionary = new DiffToolNameToExePathDictionary();
            if (CustomExpressions == null)
                CustomExpressions = new CustomExpressionsByTypeFullName();
            if (UsageStatistics == null)
                UsageStatistics = new UsageStatisticsByTelemetryKey();
            if (UserMarkedPureMethods == null)
                UserMarkedPureMethods = new List<string>();
        }

        public List<string> GetStarredItemsUniqueIDs(string typeName)
        {
            return StarredItems.GetOrCreateValue(typeName, _ => new List<string>());
        }

        public List<CustomExpressionObjectPath> GetCustomExpressions(string typeName)
        {
            return CustomExpressions.GetOrCreateValue(typeName, _ => new List<CustomExpressionObjectPath>());
        }

        protected override void OnSettingsSaving(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SettingsSaved = true;
            if (DontSaveSettingsFile)
            {
                e.Cancel = true;
                return;
            }
            bool mutexAcquired = false;
            try
            {
                try
                {
                    mutexAcquired = _settingsFileMutex.WaitOne(TimeSpan.FromSeconds(10));
                }
                catch (AbandonedMutexException)
                {
                    mutexAcquired = true;
                    Logger.SolvaVex.Warn("AbandonedMutexException occured when obtaining settingsFileMutex, " +
                                     "this probably means an instance of Visual Studio was killed.");
                }

                base.OnSettingsSaving(sender, e);
            }
            finally
            {
                if (mutexAcquired)
                    _settingsFileMutex.ReleaseMutex();
            }
        }

        protected override void OnSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
            base.OnSettingsLoaded(sender, e);
            SettingsSaved = false;
        }

        public bool HasStarredItems(string fullyQualifiedName)
        {
            return GetStarredItemsUniqueIDs(fullyQualifiedName).Any();
        }

        public SolvaVexMode SolvaVexMode
        {
            get
            {
                 return new Version(Services.VisualStudioServices.Dte.Version).Major >= 12 ? SolvaVexMode.Standard : (IsFullMode ? SolvaVexMode.Enhanced : SolvaVexMode.Standard);
            }
        }
        
        [DebuggerNonUserCode, UserScopedSetting]
        public StarredExpressionIDsByTypeFullName StarredItems
        {
            get
            {
                return ((StarredExpressionIDsByTypeFullName)(this["StarredItems"]));
            }
            set
            {
                this["StarredItems"] = value;
            }
        }

        public static ElviRioSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public ViewNameToSholdShowAgainDictionary DiscoverabilityWindowShouldNotShowAgainDictionary
        {
            get
            {
                return ((ViewNameToSholdShowAgainDictionary)(this["DiscoverabilityWindowShouldNotShowAgainDictionary"]));
            }
            set
            {
                this["DiscoverabilityWindowShouldNotShowAgainDictionary"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public CustomExpressionsByTypeFullName CustomExpressions
        {
            get
            {
                return ((CustomExpressionsByTypeFullName)(this["CustomExpressions"]));
            }
            set
            {
                this["CustomExpressions"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public List<string> RecentlyAttachedProcesses
        {
            get
            {
                return ((List<string>)(this["RecentlyAttachedProcesses"]));
            }
            set
            {
                this["RecentlyAttachedProcesses"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public SavedValueUniques SavedValueUniques
        {
            get
            {
                return ((SavedValueUniques)(this["SavedValueUniques"]));
            }
            set
            {
                this["SavedValueUniques"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public DiffToolNameToExePathDictionary DiffToolNameToExePathDictionary
        {
            get
            {
                return ((DiffToolNameToExePathDictionary)(this["DiffToolNameToExePathDictionary"]));
            }
            set
            {
                this["DiffToolNameToExePathDictionary"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public List<SavedValueUniques> RecentlyAttachedProcesses1
        {
            get
            {
                return ((List<SavedValueUniques>)(this["RecentlyAttachedProcesses1"]));
            }
            set
            {
                this["RecentlyAttachedProcesses1"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsElviRioDataTipEnabled
        {
            get
            {
                return ((bool)(this["IsElviRioDataTipEnabled"]));
            }
            set
            {
                this["IsElviRioDataTipEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsElviRioQuickWatchEnabled
        {
            get
            {
                return ((bool)(this["IsElviRioQuickWatchEnabled"]));
            }
            set
            {
                this["IsElviRioQuickWatchEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsForEachVisualizationEnabled
        {
            get
            {
                return ((bool)(this["IsForEachVisualizationEnabled"]));
            }
            set
            {
                this["IsForEachVisualizationEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsFullMode
        {
            get
            {
                return ((bool)(this["IsFullMode"]));
            }
            set
            {
                this["IsFullMode"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsLicenseReminderOn
        {
            get
            {
                return ((bool)(this["IsLicenseReminderOn"]));
            }
            set
            {
                this["IsLicenseReminderOn"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsAllowedToSendErrorReports
        {
            get
            {
                return ((bool)(this["IsAllowedToSendErrorReports"]));
            }
            set
            {
                this["IsAllowedToSendErrorReports"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("")]
        public string ErrorReportUserEmail
        {
            get
            {
                return ((string)(this["ErrorReportUserEmail"]));
            }
            set
            {
                this["ErrorReportUserEmail"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public DateTime TrialExpireDate
        {
            get
            {
                return ((DateTime)(this["TrialExpireDate"]));
            }
            set
            {
                this["TrialExpireDate"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsTrialExpireDateSet
        {
            get
            {
                return ((bool)(this["IsTrialExpireDateSet"]));
            }
            set
            {
                this["IsTrialExpireDateSet"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid ElviRioIdentifier
        {
            get
            {
                return ((Guid)(this["ElviRioIdentifier"]));
            }
            set
            {
                this["ElviRioIdentifier"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainDebuggerCanvasIssue
        {
            get
            {
                return ((bool)(this["DontShowAgainDebuggerCanvasIssue"]));
            }
            set
            {
                this["DontShowAgainDebuggerCanvasIssue"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("2")]
        public int SearchDepth
        {
            get
            {
                return ((int)(this["SearchDepth"]));
            }
            set
            {
                this["SearchDepth"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("3")]
        public int SnapshotDepth
        {
            get
            {
                return ((int)(this["SnapshotDepth"]));
            }
            set
            {
                this["SnapshotDepth"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsAllowAutomaticUpdates
        {
            get
            {
                return ((bool)(this["IsAllowAutomaticUpdates"]));
            }
            set
            {
                this["IsAllowAutomaticUpdates"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainSlowDotNet3
        {
            get
            {
                return ((bool)(this["DontShowAgainSlowDotNet3"]));
            }
            set
            {
                this["DontShowAgainSlowDotNet3"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsShowWelcomeScreen
        {
            get
            {
                return ((bool)(this["IsShowWelcomeScreen"]));
            }
            set
            {
                this["IsShowWelcomeScreen"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowConflictingProfilersWarning
        {
            get
            {
                return ((bool)(this["DontShowConflictingProfilersWarning"]));
            }
            set
            {
                this["DontShowConflictingProfilersWarning"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainFullModeSilverlight
        {
            get
            {
                return ((bool)(this["DontShowAgainFullModeSilverlight"]));
            }
            set
            {
                this["DontShowAgainFullModeSilverlight"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainFullModeNonCSharp
        {
            get
            {
                return ((bool)(this["DontShowAgainFullModeNonCSharp"]));
            }
            set
            {
                this["DontShowAgainFullModeNonCSharp"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainFullModeAzure
        {
            get
            {
                return ((bool)(this["DontShowAgainFullModeAzure"]));
            }
            set
            {
                this["DontShowAgainFullModeAzure"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainFullModeWindowsPhone
        {
            get
            {
                return ((bool)(this["DontShowAgainFullModeWindowsPhone"]));
            }
            set
            {
                this["DontShowAgainFullModeWindowsPhone"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainFullModeIIS75
        {
            get
            {
                return ((bool)(this["DontShowAgainFullModeIIS75"]));
            }
            set
            {
                this["DontShowAgainFullModeIIS75"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainFullModeOnAttachToProcess
        {
            get
            {
                return ((bool)(this["DontShowAgainFullModeOnAttachToProcess"]));
            }
            set
            {
                this["DontShowAgainFullModeOnAttachToProcess"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("0,0,0,0")]
        public Rect TextDebuggerVisualizationRestoreBounds
        {
            get
            {
                return ((Rect)(this["TextDebuggerVisualizationRestoreBounds"]));
            }
            set
            {
                this["TextDebuggerVisualizationRestoreBounds"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("0,0,0,0")]
        public Rect QuickWatchRestoreBounds
        {
            get
            {
                return ((Rect)(this["QuickWatchRestoreBounds"]));
            }
            set
            {
                this["QuickWatchRestoreBounds"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowRestartIIS
        {
            get
            {
                return ((bool)(this["DontShowRestartIIS"]));
            }
            set
            {
                this["DontShowRestartIIS"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsContextActionsEnabled
        {
            get
            {
                return ((bool)(this["IsContextActionsEnabled"]));
            }
            set
            {
                this["IsContextActionsEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TrialWasReset
        {
            get
            {
                return ((bool)(this["TrialWasReset"]));
            }
            set
            {
                this["TrialWasReset"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainWindowsPhoneNotSupported
        {
            get
            {
                return ((bool)(this["DontShowAgainWindowsPhoneNotSupported"]));
            }
            set
            {
                this["DontShowAgainWindowsPhoneNotSupported"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainFullModeMetroApp
        {
            get
            {
                return ((bool)(this["DontShowAgainFullModeMetroApp"]));
            }
            set
            {
                this["DontShowAgainFullModeMetroApp"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DotNet35EnhancedModeSupportEnabled
        {
            get
            {
                return ((bool)(this["DotNet35EnhancedModeSupportEnabled"]));
            }
            set
            {
                this["DotNet35EnhancedModeSupportEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainDotNet35EnhancedModeSupport
        {
            get
            {
                return ((bool)(this["DontShowAgainDotNet35EnhancedModeSupport"]));
            }
            set
            {
                this["DontShowAgainDotNet35EnhancedModeSupport"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public UsageStatisticsByTelemetryKey UsageStatistics
        {
            get
            {
                return ((UsageStatisticsByTelemetryKey)(this["UsageStatistics"]));
            }
            set
            {
                this["UsageStatistics"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainTrial3Days
        {
            get
            {
                return ((bool)(this["DontShowAgainTrial3Days"]));
            }
            set
            {
                this["DontShowAgainTrial3Days"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainTrial2Days
        {
            get
            {
                return ((bool)(this["DontShowAgainTrial2Days"]));
            }
            set
            {
                this["DontShowAgainTrial2Days"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainTrial1Day
        {
            get
            {
                return ((bool)(this["DontShowAgainTrial1Day"]));
            }
            set
            {
                this["DontShowAgainTrial1Day"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool DontShowAgainTrial15Days
        {
            get
            {
                return ((bool)(this["DontShowAgainTrial15Days"]));
            }
            set
            {
                this["DontShowAgainTrial15Days"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsParameterAnnotationVisualizationEnabled
        {
            get
            {
                return ((bool)(this["IsParameterAnnotationVisualizationEnabled"]));
            }
            set
            {
                this["IsParameterAnnotationVisualizationEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsRecursionAnnotationEnabled
        {
            get
            {
                return ((bool)(this["IsRecursionAnnotationEnabled"]));
            }
            set
            {
                this["IsRecursionAnnotationEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontShowAgainSimplifyInCompat
        {
            get
            {
                return ((bool)(this["DontShowAgainSimplifyInCompat"]));
            }
            set
            {
                this["DontShowAgainSimplifyInCompat"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public List<string> UserMarkedPureMethods
        {
            get
            {
                return ((List<string>)(this["UserMarkedPureMethods"]));
            }
            set
            {
                this["UserMarkedPureMethods"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsExceptionAnnotationEnabled
        {
            get
            {
                return ((bool)(this["IsExceptionAnnotationEnabled"]));
            }
            set
            {
                this["IsExceptionAnnotationEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WasForeseeReenabledForV2
        {
            get
            {
                return ((bool)(this["WasForeseeReenabledForV2"]));
            }
            set
            {
                this["WasForeseeReenabledForV2"] = value;
            }
        }


        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("0")]
        public ulong UsedKeyboardToNavigateSimplifyCount
        {
            get
            {
                return ((ulong)(this["UsedKeyboardToNavigateSimplifyCount"]));
            }
            set
            {
                this["UsedKeyboardToNavigateSimplifyCount"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowShortcutsWindowAgain
        {
            get
            {
                return ((bool)(this["ShowShortcutsWindowAgain"]));
            }
            set
            {
                this["ShowShortcutsWindowAgain"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        public List<SavedValueUniques> SavedValues
        {
            get
            {
                return ((List<SavedValueUniques>)(this["SavedValues"]));
            }
            set
            {
                this["SavedValues"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("0,0,0,0")]
        public Rect ConflictsRestoreBounds
        {
            get
            {
                return ((Rect)(this["ConflictsRestoreBounds"]));
            }
            set
            {
                this["ConflictsRestoreBounds"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("C#")]
        public string ExportFormat
        {
            get
            {
                return ((string)(this["ExportFormat"]));
            }
            set
            {
                this["ExportFormat"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowingFullyQualified
        {
            get
            {
                return ((bool)(this["ShowingFullyQualified"]));
            }
            set
            {
                this["ShowingFullyQualified"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowingPrivates
        {
            get
            {
                return ((bool)(this["ShowingPrivates"]));
            }
            set
            {
                this["ShowingPrivates"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SimplifyBoxesShouldBeAboveLine
        {
            get
            {
                return ((bool)(this["SimplifyBoxesShouldBeAboveLine"]));
            }
            set
            {
                this["SimplifyBoxesShouldBeAboveLine"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("")]
        public string CompareTool
        {
            get
            {
                return ((string)(this["CompareTool"]));
            }
            set
            {
                this["CompareTool"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowingInternals
        {
            get
            {
                return ((bool)(this["ShowingInternals"]));
            }
            set
            {
                this["ShowingInternals"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowingProtected
        {
            get
            {
                return ((bool)(this["ShowingProtected"]));
            }
            set
            {
                this["ShowingProtected"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsElviRioLinqEnabled
        {
            get
            {
                return ((bool)(this["IsElviRioLinqEnabled"]));
            }
            set
            {
                this["IsElviRioLinqEnabled"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("Strikethrough")]
        public string UnreachableTextStyle
        {
            get
            {
                return ((string)(this["UnreachableTextStyle"]));
            }
            set
            {
                this["UnreachableTextStyle"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("Background")]
        public string BooleanIndicatorStyle
        {
            get
            {
                return ((string)(this["BooleanIndicatorStyle"]));
            }
            set
            {
                this["BooleanIndicatorStyle"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SelectedPresetIndex
        {
            get
            {
                return ((int)(this["SelectedPresetIndex"]));
            }
            set
            {
                this["SelectedPresetIndex"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("12")]
        public int AnnotationFontSize
        {
            get
            {
                return ((int)(this["AnnotationFontSize"]));
            }
            set
            {
                this["AnnotationFontSize"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AnnotationCornerIndex
        {
            get
            {
                return ((int)(this["AnnotationCornerIndex"]));
            }
            set
            {
                this["AnnotationCornerIndex"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("450")]
        public int MaxExpressionWidth
        {
            get
            {
                return ((int)(this["MaxExpressionWidth"]));
            }
            set
            {
                this["MaxExpressionWidth"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF627BF9")]
        public string AnnotationPrimaryColorLight
        {
            get
            {
                return ((string)(this["AnnotationPrimaryColorLight"]));
            }
            set
            {
                this["AnnotationPrimaryColorLight"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF627BF9")]
        public string AnnotationPrimaryColorBlue
        {
            get
            {
                return ((string)(this["AnnotationPrimaryColorBlue"]));
            }
            set
            {
                this["AnnotationPrimaryColorBlue"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF627BF9")]
        public string AnnotationPrimaryColorDark
        {
            get
            {
                return ((string)(this["AnnotationPrimaryColorDark"]));
            }
            set
            {
                this["AnnotationPrimaryColorDark"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF999999")]
        public string AnnotationSecondaryColorLight
        {
            get
            {
                return ((string)(this["AnnotationSecondaryColorLight"]));
            }
            set
            {
                this["AnnotationSecondaryColorLight"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF999999")]
        public string AnnotationSecondaryColorBlue
        {
            get
            {
                return ((string)(this["AnnotationSecondaryColorBlue"]));
            }
            set
            {
                this["AnnotationSecondaryColorBlue"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FFFFFFFF")]
        public string AnnotationSecondaryColorDark
        {
            get
            {
                return ((string)(this["AnnotationSecondaryColorDark"]));
            }
            set
            {
                this["AnnotationSecondaryColorDark"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF97D834")]
        public string TrueColorBackgroundLight
        {
            get
            {
                return ((string)(this["TrueColorBackgroundLight"]));
            }
            set
            {
                this["TrueColorBackgroundLight"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF97D834")]
        public string TrueColorBackgroundBlue
        {
            get
            {
                return ((string)(this["TrueColorBackgroundBlue"]));
            }
            set
            {
                this["TrueColorBackgroundBlue"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FF73CC4A")]
        public string TrueColorBackgroundDark
        {
            get
            {
                return ((string)(this["TrueColorBackgroundDark"]));
            }
            set
            {
                this["TrueColorBackgroundDark"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FFFF8A8A")]
        public string FalseColorBackgroundLight
        {
            get
            {
                return ((string)(this["FalseColorBackgroundLight"]));
            }
            set
            {
                this["FalseColorBackgroundLight"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FFFF8A8A")]
        public string FalseColorBackgroundBlue
        {
            get
            {
                return ((string)(this["FalseColorBackgroundBlue"]));
            }
            set
            {
                this["FalseColorBackgroundBlue"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("#FFF46969")]
        public string FalseColorBackgroundDark
        {
            get
            {
                return ((string)(this["FalseColorBackgroundDark"]));
            }
            set
            {
                this["FalseColorBackgroundDark"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UsePrimaryColorForKeyOnStarredValues
        {
            get
            {
                return ((bool)(this["UsePrimaryColorForKeyOnStarredValues"]));
            }
            set
            {
                this["UsePrimaryColorForKeyOnStarredValues"] = value;
            }
        }

        [DebuggerNonUserCode, UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GlanceMode
        {
            get
            {
                return ((int)(this["GlanceMode"]));
            }
            set
            {
                this["GlanceMode"] = value;
            }
        }
        

        [DebuggerNonUserCode, 
         UserScopedSetting, 
         DefaultSettingValue("False")]
        public bool SearchOnlyFieldsAndAutoProps
        {
            get
            {
                return ((bool)(this["SearchOnlyFieldsAndAutoProps"]));
            }
            set
            {
                this["SearchOnlyFieldsAndAutoProps"] = value;
            }
        }
    }
}
