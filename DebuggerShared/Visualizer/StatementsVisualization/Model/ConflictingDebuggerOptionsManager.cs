/*
 * Detects debugger options that clash with the expression views and turns them off once the user
 * agrees. One shared MEF instance keeps two flags: IsWaitingForDesignMode, set when an option is
 * switched off during a debug session and cleared by the controller's EnterDesignMode event, and
 * _restartRequired, set while the confirmation text is built. While either flag is set,
 * IsConflictDetected stays true and FixConflicts only asks for a restart. Otherwise FixConflicts
 * shows an OK/Cancel dialog and, on OK, calls TurnOffConflictingOptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.UI;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.Controller;

// ReSharper disable InconsistentNaming

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConflictingDebuggerOptionsManager
    {
        /// <summary>
        /// An option counts as a conflict only on Visual Studio major versions at or above its
        /// minimum and while the debugger reports a nonzero value for it.
        /// </summary>
        private readonly List<ConflictingOption> _conflictingOptions;
        private readonly IDebuggerInternalAdapter _debuggerInternal;
        private readonly IVsProperties _vsProperties;
        private bool _restartRequired;
        private const string DialogTitle = "SolvaVex";

        [ImportingConstructor]
        public ConflictingDebuggerOptionsManager(
            DebugController debugController,
            IVsProperties vsProperties)
        {
            // If any step throws, the error is only logged and the instance is still created with
            // whatever fields were assigned before the failure.
            try
            {
                _vsProperties = vsProperties;
                _debuggerInternal = VisualStudioServices.DebuggerInternal;
                debugController.EnterDesignMode += OnEnterDesignMode;
                // Legacy evaluators count from major version 14 and need a restart to change;
                // compatibility mode counts from 12 and needs none.
                _conflictingOptions = new List<ConflictingOption>
                {

                    new ConflictingOption(
                        "Use legacy C# and VB expression evaluators",
                        DEBUGGER_OPTIONS.Option_UseLegacyManagedEE,
                        14,
                        true),
                    new ConflictingOption(
                        "Managed Compatibility Mode",
                        DEBUGGER_OPTIONS.Option_ManagedDebugEngineCompatibilityMode_Normal,
                        12,
                        false)


                };
            }
            catch (Exception ex) { ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex); }
        }

        public bool IsWaitingForDesignMode { get; private set; }

        public void TurnOffConflictingOptions()
        {
            foreach (var option in _conflictingOptions.Where(IsConflictDetected))
            {
                // Outside design mode the change only applies to a later session, so the flag
                // keeps a conflict reported until the debugger next enters design mode.
                if (!IsInDesignMode())
                    IsWaitingForDesignMode = true;
                _debuggerInternal.SetDebuggerOption(option.Option, 0);
            }
        }

        private static bool IsInDesignMode()
        {
            return VisualStudioServices.DteDebugger.CurrentMode == EnvDTE.dbgDebugMode.dbgDesignMode;
        }

        public bool IsConflictDetected()
        {
            // After options are switched off, the flags keep this true, so FixConflicts shows a
            // restart message instead of the dialog.
            return IsWaitingForDesignMode || _restartRequired || _conflictingOptions.Any(IsConflictDetected);
        }

        private bool IsConflictDetected(ConflictingOption option)
        {
            // Example: on major version 12, legacy evaluators are never a conflict (12 < 14),
            // while compatibility mode is whenever its value is nonzero.
            return _vsProperties.Version.Major >= option.MinimumVSVersion &&
                   _debuggerInternal.GetDebuggerOption(option.Option) != 0;
        }

        private void OnEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            IsWaitingForDesignMode = false;
        }

        public void FixConflicts(bool showDontShowAgainOption = false)
        {
            // Checks run in this order: pending Visual Studio restart, pending session restart,
            // then an actual conflict; only the last reaches the dialog.
            if (_restartRequired)
            {
                SolvaVexMessageBoxWindow.Show(DialogTitle,
                "Please restart Visual Studio to enable this feature.", MessageBoxButton.OK);
                return;
            }
            if (IsWaitingForDesignMode)
            {
                SolvaVexMessageBoxWindow.Show(DialogTitle,
                "Please restart your debugging session to enable this feature.", MessageBoxButton.OK);
                return;
            }
            if (!IsConflictDetected())
                return;

            var result = ShowDisableConflictsDialog(showDontShowAgainOption);
            if (result == MessageBoxResult.OK)
                TurnOffConflictingOptions();
            else
                _restartRequired = false;
        }

        private MessageBoxResult ShowDisableConflictsDialog(bool dontShowAgain = false)
        {
            // With dontShowAgain, the window also gets the key "DontShowAgainSimplifyInCompat" and
            // a label text; without it, both are null.
            return SolvaVexMessageBoxWindow.Show(DialogTitle,
                GetFixConflictsMessage(), dontShowAgain? "DontShowAgainSimplifyInCompat":null, dontShowAgain?"Don't show this again":null, MessageBoxButton.OKCancel);
        }

        private string GetFixConflictsMessage()
        {
            var conflictingOptions = _conflictingOptions.Where(IsConflictDetected).ToList();
            // Sets _restartRequired while building the text, before the user answers; FixConflicts
            // clears it unless the user confirms, after which FixConflicts returns before reaching
            // here, so it stays true for the shared instance's lifetime.
            _restartRequired = conflictingOptions.Any(c => c.RequiresVSRestart);
            // Two detected options give the word "options" and both names joined by " and "; one
            // gives "option" and a single name.
            var optionsStr = (conflictingOptions.Count>1?"options ":"option ") + string.Join(" and ",
                conflictingOptions.Select(o => o.Name.SurroundWithQuotes()));

            var sb = new StringBuilder();
            sb.AppendLine($"In order to take full advantage of SolvaVex's features, debugger {optionsStr} will be disabled. ");
            sb.AppendLine();
            // A restart note takes precedence; otherwise a session note is added only when the
            // debugger is not in design mode.
            if (_restartRequired)
                sb.AppendLine("This change will only take effect afer you restart Visual Studio.");
            else if (!IsInDesignMode())
                sb.AppendLine("This change will only take effect in your debugging session.");

            return sb.ToString();
        }

        private class ConflictingOption
        {
            public ConflictingOption(string name, DEBUGGER_OPTIONS option, int minimumVSVersion, bool requiresVSRestart)
            {
                Name = name;
                Option = option;
                MinimumVSVersion = minimumVSVersion;
                RequiresVSRestart = requiresVSRestart;
            }

            public string Name { get; private set; }
            public DEBUGGER_OPTIONS Option { get; private set; }
            public int MinimumVSVersion { get; private set; }
            public bool RequiresVSRestart { get; private set; }
        }
    }
}
