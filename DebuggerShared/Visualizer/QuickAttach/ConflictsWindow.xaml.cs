/*
 * A WPF window that lists several running processes so the user can pick which ones to attach the
 * debugger to. The constructor looks up each process's executable path with one WMI query, builds
 * ProcessData rows titled through ActiveProcessesInspector and binds them to ConflictsList. It
 * then starts a background task that flags rows already being debugged by the DTE debugger, or
 * belonging to the current process. The attach button, a double-click or Enter all go through
 * SelectProcessAndClose. That method adds selections not in debug to ResolvedProcess, closes the
 * window and reports the rest in a message box; if the window is cancelled, ResolvedProcess stays
 * empty.
 */
namespace DebuggerShared.Visualizer.QuickAttach
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Attach_As_Admin;
    using EnvDTE;
    using EnvDTE90;
    using Extension_Methods;
    using Helpers.Interfaces;
    using JetBrains.Annotations;
    using Misc;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using UI;
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Interaction logic for ConflictsWindow.xaml
    /// </summary>
    public partial class ConflictsWindow : IWindowWithRestoreBoundsSettings, IWindow
    {
        private readonly ActiveProcessesInspector _activeProcessesInspector;

        [UsedImplicitly]
        public bool IsCurrentUserAdministrator { get; set; }

        /// <summary>
        /// Filled by the background coloring task with the processes the DTE debugger reports as
        /// being debugged.
        /// </summary>
        private IEnumerable<Process3> RecentAttachedProcesses { get; set; }

        /// <summary>
        /// conflictingProcesses must hold at least one process, because the first one alone decides
        /// which grid columns are shown.
        /// </summary>
        public ConflictsWindow(IEnumerable<Process> conflictingProcesses, ActiveProcessesInspector activeProcessesInspector)
        {
            _activeProcessesInspector = activeProcessesInspector;
            InitializeComponent();

            // Turns the input into an array so it is enumerated only once and can be indexed.
            var arrayProcesses = conflictingProcesses as Process[] ?? conflictingProcesses.ToArray();
            // Must run before InitGridViewWorkerProcessColumns, which reads this flag.
            IsCurrentUserAdministrator = AdminHelper.IsCurrentUserAdministrator();
            InitGridViewWorkerProcessColumns(arrayProcesses[0].ProcessName);
            // Every process id must be a key here, so each process must still appear in the WMI
            // result when row data is built on the next lines.
            ProcessesFullPathDictionary = GetPathForProcesses(arrayProcesses);

            var processes = _activeProcessesInspector.GetActiveProcesses();
            ProcessesToDataContext = new ObservableCollection<ProcessData>(arrayProcesses.Select(process => new ProcessData(process, IsWorkerProcessesConflict, ProcessesFullPathDictionary[process.Id]) {Title = ActiveProcessesInspector.GetTitle(process, processes)}).ToList());

            ConflictsList.DataContext = ProcessesToDataContext;
            // Started only after the rows exist, because the task looks rows up by process id.
            StartColorProcessesInDebugTask();
            this.ResolvedProcess = new List<Process>();
        }

        private void StartColorProcessesInDebugTask()
        {
            // Runs on a thread-pool task so that querying the DTE debugger does not hold up the
            // constructor.
            System.Threading.Tasks.Task.Factory.StartNew(ColorProcessesInDebug);
        }

        private void ColorProcessesInDebug()
        {
            // If the debugger reports no collection, the method returns early and no row is
            // marked, not even the current process.
            var recentAttachedProcessesIter = VisualStudioServices.DteDebugger.DebuggedProcesses;
            if (recentAttachedProcessesIter == null)
            {
                return;
            }

            RecentAttachedProcesses = recentAttachedProcessesIter.Cast<Process3>();
            foreach (var debuggedProcess in RecentAttachedProcesses)
            {
                int debuggedProcessId = debuggedProcess.ProcessID;
                // Example: if the debugger reports ids 1200 and 3400 and only 3400 is listed, just
                // that row gets IsInDebug; a negative index means the id is not listed.
                int debuggedProcessIndex = ProcessesToDataContext.FirstIndexWhere((proc, i) => proc.ProcessId == debuggedProcessId);
                if (debuggedProcessIndex >= 0)
                {
                    ProcessesToDataContext[debuggedProcessIndex].IsInDebug = true;
                }
            }
            // The process hosting this window is also marked, so selecting it is reported instead
            // of attached.
            int currentProcessId = Process.GetCurrentProcess().Id;
            int currentProcessIndex = ProcessesToDataContext.FirstIndexWhere((proc, i) => proc.ProcessId == currentProcessId);
            if (currentProcessIndex >= 0)
            {
                ProcessesToDataContext[currentProcessIndex].IsInDebug = true;
            }
        }

        private ObservableCollection<ProcessData> ProcessesToDataContext { get; set; }

        private Dictionary<int, string> ProcessesFullPathDictionary { get; set; }

        /// <summary>
        /// Runs one WMI query over all processes and inner-joins it with the given processes by id;
        /// processes missing from the result are dropped. ToDictionary throws if an id appears
        /// twice.
        /// </summary>
        private static Dictionary<int, string> GetPathForProcesses(IEnumerable<Process> processName)
        {
            using (var mos = new ManagementObjectSearcher(string.Format("SELECT ProcessId, ExecutablePath FROM Win32_Process")))
            using (var moc = mos.Get())
            {
                return processName
                    .Join(moc.Cast<ManagementObject>(),
                        p => p.Id,
                        mo => (int)(uint)mo["ProcessId"],
                        (p, mo) => new { PID = (int)(uint)mo["ProcessId"], Path = (string)mo["ExecutablePath"] }
                    ).ToDictionary(item => item.PID, item => item.Path);
            }
        }

        /// <summary>
        /// Collects the selected processes that are not already in debug; it is appended to and
        /// never cleared.
        /// </summary>
        public List<Process> ResolvedProcess { get; set; }

        public Rect StoredRestoreBounds
        {
            get { return ElviRioSettings.Default.ConflictsRestoreBounds; }
            // Each assignment saves the settings right away, so the bounds persist without a
            // separate save step.
            set
            {
                ElviRioSettings.Default.ConflictsRestoreBounds = value;
                ElviRioSettings.Default.Save();
            }
        }

        /// <summary>
        /// Worker-process mode is used only when the first process is named w3wp and the user is an
        /// administrator; the two flags always end up opposite to each other.
        /// </summary>
        private void InitGridViewWorkerProcessColumns(string pProcessName)
        {
            if ((String.Equals(Path.GetFileName(pProcessName), "w3wp", StringComparison.InvariantCultureIgnoreCase)) && IsCurrentUserAdministrator)
            {
                IsWorkerProcessesConflict = true;
                IsRegularProcessesConflict = false;
                return;
            }
            IsWorkerProcessesConflict = false;
            IsRegularProcessesConflict = true;
        }

        /// <summary>
        /// Exceptions from the handlers are logged instead of propagated into WPF's event dispatch.
        /// </summary>
        private void AttachButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectProcessAndClose();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void ConflictsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ConflictsList.SelectedItem != null)
                {
                    SelectProcessAndClose();
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Keeps the Attach button enabled exactly while something is selected.
        /// </summary>
        private void ConflictsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ConflictsList.SelectedItem != null)
                {
                    AttachButton.IsEnabled = true;
                }
                else
                {
                    AttachButton.IsEnabled = false;
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        [UsedImplicitly]
        public bool IsWorkerProcessesConflict { get; set; }

        [UsedImplicitly]
        public bool IsRegularProcessesConflict { get; set; }

        /// <summary>
        /// Handles multiple selections. Example: selecting id 10, which is in debug, and id 20 adds
        /// only process 20 to ResolvedProcess and names 10 in the message.
        /// </summary>
        private void SelectProcessAndClose()
        {
            Guard.Assert(ConflictsList.SelectedItems != null && ConflictsList.SelectedItems.Count > 0, "A process must be selected at this point - This shouldn't happen");

            var processesInDebug = new List<string>();
            
            foreach (var proc in ConflictsList.SelectedItems.Cast<ProcessData>())
            {
                if (proc.IsInDebug)
                {
                    processesInDebug.Add(proc.ProcessId.ToString(CultureInfo.InvariantCulture));    
                }
                else
                {
                    ResolvedProcess.Add(proc.Process);
                }                
            }

            // The window closes before the message box is shown, so the message appears after the
            // list has gone.
            this.Close();
            ShowMessageBox(processesInDebug.Cast<object>().ToArray());
        }

        /// <summary>
        /// Shows nothing when the array is empty; otherwise the wording is singular for one id and
        /// plural for more, e.g. ids 10 and 22 become "10, 22". The window Title is used as the
        /// caption.
        /// </summary>
        private void ShowMessageBox(object[] processesInDebug)
        {
            if (processesInDebug.Length == 0)
            {
                return;
            }

            string strMessage = processesInDebug.Length == 1
                ? "Can not attach next process with ID " + processesInDebug[0] + " it is already in debug."
                : "Can not attach next processes " + String.Join(", ", processesInDebug) + " they are already in debug.";

            SolvaVexMessageBoxWindow.Show(Title, strMessage, MessageBoxButton.OK);
        }

        /// <summary>
        /// On each activation the first row is selected again and its container is focused, so
        /// keyboard input starts on that row. The container can be null if it has not been
        /// generated yet.
        /// </summary>
        private void Window_Activated(object sender, System.EventArgs e)
        {
            try
            {
                if (ConflictsList.Items.Count > 0)
                {
                    ConflictsList.SelectedIndex = 0;
                    var lvitem = (ListBoxItem)ConflictsList.ItemContainerGenerator.ContainerFromIndex(0);
                    if (lvitem != null)
                    {
                        lvitem.Focus();
                    }
                }
            }
            catch (Exception exception) { ErrorNotificationLogger.LogException(exception); }
        }

        /// <summary>
        /// Escape cancels; Enter attaches, but only when a row is selected.
        /// </summary>
        private void ModelessWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
                else if (e.Key == Key.Return)
                {
                    if (ConflictsList.SelectedItem != null)
                    {
                        SelectProcessAndClose();
                    }
                }
            }
            catch (Exception exception) { ErrorNotificationLogger.LogException(exception); }
        }


    }
}
