/*
 * The IDE's services in one static place. The package that loads first hands its service provider
 * to Initialize; every property then resolves its service through that provider on each read.
 * The IDE version is VisualStudioVersionService's, read once from the DTE.
 */
using System;
using System.IO;
using System.Windows;
using DebuggerShared.Services.Debugger;
using EnvDTE80;
using EnvDTE90a;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using IServiceProvider = System.IServiceProvider;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace DebuggerShared.Services
{
    public static class VisualStudioServices
    {
        private static readonly Guid CSharpLanguageServiceGuid = new Guid("694DD9B6-B865-4C5B-AD85-86356E9C88DC");
        private static IServiceProvider _serviceProvider;
        private static IDebuggerInternalAdapter _debuggerInternal;
        private static Window _dummyInvokeWindow;

        public static void Initialize(IServiceProvider package)
        {
            if (package == null) throw new ArgumentNullException(nameof(package));
            _serviceProvider = package;
            _dummyInvokeWindow = _dummyInvokeWindow ?? new Window(); // the packages initialise on the UI thread
        }

        public static IServiceProvider Package => _serviceProvider;

        public static bool FullVersionInstalled { get; set; }

        public static TReturnType GetService<TRequestType, TReturnType>() where TReturnType : class
        {
            if (_serviceProvider == null)
                throw new InvalidOperationException("VisualStudioServices.Initialize must be called before any service is read");
            return _serviceProvider.GetService(typeof(TRequestType)) as TReturnType;
        }

        public static DTE2 Dte => GetService<SDTE, DTE2>();

        public static Debugger4 DteDebugger => (Debugger4)Dte.Debugger;

        public static IComponentModel ComponentModel => GetService<SComponentModel, IComponentModel>();

        public static IVsEditorAdaptersFactoryService VsEditorAdaptersFactoryService => ComponentModel.GetService<IVsEditorAdaptersFactoryService>();

        public static IVsTextManager2 VsTextManager => GetService<SVsTextManager, IVsTextManager2>();

        public static IVsShell VsShell => GetService<SVsShell, IVsShell>();

        public static IVsMonitorSelection MonitorSelection => GetService<SVsShellMonitorSelection, IVsMonitorSelection>();

        public static IVsSolution VsSolution => GetService<SVsSolution, IVsSolution>();

        public static IVsRunningDocumentTable RunningDocumentTable => GetService<SVsRunningDocumentTable, IVsRunningDocumentTable>();

        public static IVsDebugger VsDebugger => GetService<SVsShellDebugger, IVsDebugger>();

        public static IOleComponentManager OleComponentManager => GetService<SOleComponentManager, IOleComponentManager>();

        public static IOleServiceProvider OLEServiceProvider => (IOleServiceProvider)_serviceProvider;

        /// <summary>
        /// The colour theme service; callers read it through dynamic, so it is handed out untyped.
        /// </summary>
        public static object ThemeColorService => GetService<Microsoft.Internal.VisualStudio.Shell.Interop.SVsColorThemeService, object>();

        /// <summary>
        /// The C# language service's debug info: validates breakpoint locations in C# buffers.
        /// </summary>
        public static IVsLanguageDebugInfo CSharpLanguageDebugInfo =>
            new Microsoft.VisualStudio.Shell.ServiceProvider(OLEServiceProvider).GetService(CSharpLanguageServiceGuid) as IVsLanguageDebugInfo;

        /// <summary>
        /// The debugger's internal services, through the adapter that matches the running IDE.
        /// </summary>
        public static IDebuggerInternalAdapter DebuggerInternal =>
            _debuggerInternal ?? (_debuggerInternal = GetVisualStudioVersion().Major >= 11
                ? (IDebuggerInternalAdapter)new DebuggerInternalAdapter110(VsDebugger)
                : new DebuggerInternalAdapter100(VsDebugger));

        /// <summary>
        /// The IDE's Common7 folder (the parent of the folder that holds devenv.exe).
        /// </summary>
        public static string VisualStudioCommon7Path => Path.GetDirectoryName(Path.GetDirectoryName(Dte.FullName));

        /// <summary>
        /// A window never shown, created on the UI thread by Initialize (before it, by the first reader): its
        /// Dispatcher runs work on the UI thread, whatever thread reads it.
        /// </summary>
        public static Window DummyInvokeWindow => _dummyInvokeWindow ?? (_dummyInvokeWindow = new Window());

        public static Version GetVisualStudioVersion()
        {
            return VisualStudioVersionService.VisualStudioVersion;
        }

        public static bool PreVS14 => GetVisualStudioVersion().Major < 14;

        public static bool PreVS15 => GetVisualStudioVersion().Major < 15;

        public static void ExecuteCommand(VsCommandIdentifier command)
        {
            object customIn = null, customOut = null;
            Dte.Commands.Raise(command.GUID, command.Index, ref customIn, ref customOut);
        }
    }
}
