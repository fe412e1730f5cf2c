using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.QuickAttach.Attach_As_Admin;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.QuickAttach
{
    /// <summary>
    /// Quick attach: the popup of recent attach targets (one shortcut each, QuickAttachCommandsEnum)
    /// and of running processes, and attaching the debugger by process name or id. The recent
    /// targets are process names, kept in ElviRioSettings.RecentlyAttachedProcesses in shortcut order.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuickProcessAttachEngine
    {
        private const string Title = "Quick Attach";
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);

        /// <summary>
        /// One recent target per quick-attach command id.
        /// </summary>
        private static readonly int MaxRecentAttachments = Enum.GetValues(typeof(QuickAttachCommandsEnum)).Length;

        private readonly ActiveProcessesInspector _activeProcessesInspector;

        [ImportingConstructor]
        public QuickProcessAttachEngine(ActiveProcessesInspector activeProcessesInspector)
        {
            try
            {
                _activeProcessesInspector = activeProcessesInspector;
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exception);
            }
        }

        /// <summary>
        /// Shows the popup. Entries the user deletes there leave the settings when it closes; the
        /// processes the user picks are attached after it closed.
        /// </summary>
        public void PresentAttachOptions()
        {
            var recentAttachments = GetRecentAttachments();
            recentAttachments.ForEach(option => option.IsAlive = Process.GetProcessesByName(option.ProcessName).Any());
            var window = new RecentAttachmentsWindow(recentAttachments, _activeProcessesInspector);
            window.Closed += (sender, args) => SaveRecentAttachments(recentAttachments.Select(option => option.ProcessName));
            window.UserChoseProcessInRecentProcessesList += (sender, args) => AttachToProcessByName(args.ProcessName);
            window.UserChoseProcessInSearch += (sender, args) => args.Processes.ForEach(process => AttachToProcess(process));
            window.Show();
        }

        /// <summary>
        /// Attaches to the recent target whose shortcut has this command id; nothing when there is none.
        /// </summary>
        public void AttachToProcessByCommandMenuId(uint commandMenuId)
        {
            var attachOption = GetRecentAttachments().FirstOrDefault(option => option.MenuCommandId == commandMenuId);
            if (attachOption != null)
            {
                AttachToProcessByName(attachOption.ProcessName);
            }
        }

        /// <summary>
        /// Whether a debugger (any, this one included) is attached to the process; false when the
        /// process can't be opened or has exited.
        /// </summary>
        public static bool HasAttachedDebugger(Process process)
        {
            try
            {
                bool isDebuggerPresent;
                return CheckRemoteDebuggerPresent(process.Handle, out isDebuggerPresent) && isDebuggerPresent;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CheckRemoteDebuggerPresent(IntPtr process, [MarshalAs(UnmanagedType.Bool)] out bool isDebuggerPresent);

        /// <summary>
        /// One running process of that name is attached at once; among several, the user picks in
        /// the conflicts window.
        /// </summary>
        private void AttachToProcessByName(string processName)
        {
            var currentProcessId = Process.GetCurrentProcess().Id;
            var processes = Process.GetProcessesByName(processName).Where(process => process.Id != currentProcessId).ToList();
            if (processes.Count == 0)
            {
                SolvaVexMessageBoxWindow.Show(Title, $"No process named {processName} is running.");
                return;
            }
            if (processes.Count == 1)
            {
                AttachToProcess(processes[0]);
                return;
            }

            var conflictsWindow = new ConflictsWindow(processes, _activeProcessesInspector);
            ((IWindow)conflictsWindow).ShowDialog();
            conflictsWindow.ResolvedProcess.ForEach(process => AttachToProcess(process));
        }

        /// <summary>
        /// Attaches the debugger and records the process name as a recent target. Attaching to a
        /// process of another user (e.g. a web server worker process) needs Visual Studio to run as
        /// administrator: the user is told so.
        /// </summary>
        private RecordAttachStatus AttachToProcess(Process process)
        {
            var debuggedProcess = VisualStudioServices.DteDebugger.LocalProcesses
                                                      .Cast<EnvDTE.Process>()
                                                      .FirstOrDefault(localProcess => localProcess.ProcessID == process.Id);
            if (debuggedProcess == null)
            {
                return RecordAttachStatus.WrongId;
            }

            try
            {
                debuggedProcess.Attach();
            }
            catch (COMException exception) when (exception.ErrorCode == E_ACCESSDENIED)
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FailedToAttachDueToAdminPermissions);
                SolvaVexMessageBoxWindow.Show(Title, $"Could not attach to {process.ProcessName} ({process.Id}): access is denied. Run Visual Studio as administrator to attach to it.", MessageBoxButton.OK);
                return RecordAttachStatus.WrongId;
            }

            var recentProcessNames = GetRecentProcessNames();
            var status = RecordAttachment(recentProcessNames, process.ProcessName);
            if (status == RecordAttachStatus.Succeed)
            {
                SaveRecentAttachments(recentProcessNames);
            }
            else
            {
                Logger.SolvaVex.InfoFormat("Quick attach: {0} not recorded as a recent target ({1})", process.ProcessName, status);
            }
            return status;
        }

        /// <summary>
        /// Adds the name after the recent targets, so every target keeps its shortcut; a full list
        /// takes no more (the user deletes entries in the popup to make room).
        /// </summary>
        internal static RecordAttachStatus RecordAttachment(List<string> recentProcessNames, string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                return RecordAttachStatus.WrongName;
            }
            if (recentProcessNames.Contains(processName))
            {
                return RecordAttachStatus.AlreadyExist;
            }
            if (recentProcessNames.Count >= MaxRecentAttachments)
            {
                return RecordAttachStatus.RecordContainerIsFull;
            }
            recentProcessNames.Add(processName);
            return RecordAttachStatus.Succeed;
        }

        private static List<string> GetRecentProcessNames()
        {
            return (ElviRioSettings.Default.RecentlyAttachedProcesses ?? new List<string>())
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Take(MaxRecentAttachments)
                .ToList();
        }

        private static List<AttachOptionData> GetRecentAttachments()
        {
            return GetRecentProcessNames()
                .Select((processName, index) => new AttachOptionData(processName, false, index))
                .ToList();
        }

        private static void SaveRecentAttachments(IEnumerable<string> processNames)
        {
            ElviRioSettings.Default.RecentlyAttachedProcesses = processNames.ToList();
            ElviRioSettings.Default.Save();
        }
    }
}
