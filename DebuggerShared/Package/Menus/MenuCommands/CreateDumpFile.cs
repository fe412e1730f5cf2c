/*
 * Adds a menu command, enabled only in break mode, that writes a full minidump of the debugged
 * process into a Dumps folder under the user's Personal folder. It then launches the current
 * process's executable with the dump path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.IO;

using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;

using EnvDTE80;

using EnvDTE;

using SafeDebuggerShared.Services.Telemetries;

using SolvaVex.Infrastructure.Common.Extensions;

using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateDumpFile : MenuCommandBuilderBase
    {
        [ImportingConstructor]
        public CreateDumpFile(
            IAboutWindowPresenter aboutWindowPresenter) :
            base(aboutWindowPresenter)
        {
        }
        
        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // The enabled state comes from the override below. The program started is the first
            // module of the process running this code, and the dump path is passed to it in
            // quotes, so a path with spaces stays one argument.
            yield return GetEnabledOnlyInDebugMenuItem(SolvaVexCommands.CreateDumpFile, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureCreateDump, SolvaVexContext.UnknownContext);
                var filePath = CreateDump();
                System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().Modules[0].FileName, filePath.SurroundWithQuotes());
            });
        }

        private static string CreateDump()
        {
            var currentProcess = VisualStudioServices.DteDebugger.CurrentProcess;
            // For a debuggee named "C:\app\Foo.exe" with ID 1234, the name is "Foo.exe_PID_1234_"
            // followed by the local time in yyyy-MM-dd--HH-mm-ss form and ".dmp".
            var fileName = $"{Path.GetFileName(currentProcess.Name)}_PID_{currentProcess.ProcessID}_{DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss")}.dmp";
            var dumpsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Dumps");
            var filePath = Path.Combine(dumpsDirectory, fileName);
            // The folder is created on first use, so WriteMinidump has a directory to write into.
            if (!Directory.Exists(dumpsDirectory))
            {
                Directory.CreateDirectory(dumpsDirectory);
            }
            VisualStudioServices.DteDebugger.WriteMinidump(filePath, dbgMinidumpOption.dbgMinidumpFull);
            return filePath;
        }

        /// <summary>
        /// Replaces the base rule: the command is always visible but enabled only while the
        /// debugger is in break mode.
        /// </summary>
        protected override void OnEnabledOnlyInDebugModeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand != null)
            {
                menuCommand.Enabled = VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgBreakMode;
                menuCommand.Visible = true;
            }
        }
    }
}
