/*
 * Sets up the debugger add-in when the shell auto-loads it at the start of debugging. The
 * constructor sets the grid component's license key before any grid can be created. Initialize
 * then runs in a fixed order: it wires the shared service locators, runs the base package setup,
 * sets the full-version flag, prepares the tool window factory, and finally switches on a UI
 * context showing that the full edition is installed.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using DebuggerShared.Services;
using DebuggerShared.Services.ToolWindows;
using Microsoft.VisualStudio.Shell.Interop;
using Xceed.Wpf.DataGrid;
using SolvaVex.Infrastructure.Common.Services;

namespace Visualizer2010
{
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    [Guid(SolvaVexPackageGuids.SolvaVexPackageGuid)]
    [ProvideAutoLoad(UIContextGuids80.Debugging)]
    [ProvideToolWindow(typeof (ForEachToolWindow), MultiInstances = false, Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.AlwaysFloat, Transient = false, PositionX = 100, PositionY = 100, Width = 300, Height = 300)]
    [ProvideToolWindow(typeof(TracepointsViewerWindow), MultiInstances = false, Orientation = ToolWindowOrientation.Bottom, Style = VsDockStyle.Tabbed, Window = ToolWindowGuids80.Outputwindow, PositionX = 100, PositionY = 100, Width = 500, Height = 500)]
    [ProvideToolWindow(typeof(ExceptionViewerWindow), MultiInstances=false, Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.AlwaysFloat, PositionX = 100, PositionY = 100, Width = 600, Height = 320)]
    [ProvideToolWindow(typeof(FluentExpressionResultsToolWindow), MultiInstances = false, Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.AlwaysFloat, PositionX = 100, PositionY = 100, Width = 600, Height = 500, Transient = true)]
    public sealed class SolvaVexPackage : Package
    {
        public SolvaVexPackage()
        {
            Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";



        }

        protected override void Initialize()
        {
            // Must run first, because RegisterSolvaVexProUIContext later reads MonitorSelection
            // from these services.
            VisualStudioServices.Initialize(this);

            VisualStudioVersionService.Initialize(this);

            base.Initialize();


            // Set before the tool window factory starts, so the flag is already true when any
            // window is created.
            VisualStudioServices.FullVersionInstalled = true;
            
            ToolWindowFactory.Initialize(this);

            RegisterSolvaVexProUIContext();
        }

        private void RegisterSolvaVexProUIContext()
        {
            // Copied into a local because GetCmdUIContextCookie takes the GUID by ref.
            var guid = GuidList.GuidUIContextSolvaVexProInstalled;
            var selectionMonitor = VisualStudioServices.MonitorSelection;
            uint uiCookie;

            // The shell turns the context GUID into a cookie, and SetCmdUIContext needs that
            // cookie rather than the GUID.
            selectionMonitor.GetCmdUIContextCookie(ref guid, out uiCookie);
            // A value of 1 marks the context active, and 0 would clear it.
            selectionMonitor.SetCmdUIContext(uiCookie, 1);
        }

        /// <summary>
        /// Asks the shell to load a package by its fixed GUID and ignores the package interface it
        /// returns.
        /// </summary>
        private static void ForceObraTixPackageToLoad(IVsShell shell)
        {
            IVsPackage obraTixPackage;

            //solvavex lite package id {973119f1-f2be-424e-96a8-52afd4a0effd}
            var packageGuid = new System.Guid("973119f1-f2be-424e-96a8-52afd4a0effd");

            // force the ObraTixPackage to load
            shell.LoadPackage(ref packageGuid, out obraTixPackage);
        }
    }
}
