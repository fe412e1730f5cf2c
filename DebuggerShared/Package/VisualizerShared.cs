/*
 * Shared MEF part that sets up the package when it is composed. The constructor picks the simplify
 * context menu factory that matches the lite or full build. It publishes the debug controller,
 * type finder and view model locator through static properties for code outside MEF. It then, in
 * order, installs a dispatcher exception handler, a trace listener and an assembly resolver,
 * checks the license, creates the menu commands and starts the startable services. Failures in
 * this second half are logged without being shown to the user. Dispose removes the handlers and
 * disposes the services handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Caching;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Helpers.License;
using SafeDebuggerShared.Visualizer.Controller;
using Thread = System.Threading.Thread;


namespace DebuggerShared.Package
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(VisualizerShared))]
    public sealed class VisualizerShared : IDisposable
    {
        private readonly StartableServicesHandler _startableServicesHandler;
        private readonly VsMenuCommandsProvider _commandsProvider;
        private readonly IAboutWindowPresenter _aboutWindow;
        /// <summary>
        /// These static properties are set by the constructor of the single shared instance and are
        /// null until it runs.
        /// </summary>
        public static DebugController DebugController { get; private set; }
        public static ITypeFinder TypeFinder { get; set; }
        private IEnumerable<MenuCommand> _commands;
        private Dispatcher _dispatcher;


        [ImportingConstructor]
        public VisualizerShared(
            StartableServicesHandler startableServicesHandler,
            VsMenuCommandsProvider commandsProvider,
            IVsTextViewVirtualExtension textViewVirtualExtension,
            IDebugVisualizerService debugVisualizerService,
            IAboutWindowPresenter aboutWindow,
            [ImportMany] IEnumerable<Lazy<ISimplifyContextMenuFactory, IFeatureMetaData>> lazySimplifyContextMenuFactories,
            ViewModelLocator viewModelLocator,
            DebugController debugController,
            Visualizer.TypeFinder typeFinder)
        {
            try
            {
                // First throws when no factory's metadata matches the current build. The outer
                // catch then logs the error, none of the remaining setup runs, and these statics
                // and _commands stay unset.
                var freeVersion = FeatureToggle.IsRunningLiteVersion;
                SimplifyContextMenuFactory =
                    lazySimplifyContextMenuFactories.First(
                        lf => lf.Metadata.LiteVersion == freeVersion).Value;

                ViewModelLocator = viewModelLocator;

                _startableServicesHandler = startableServicesHandler;
                _commandsProvider = commandsProvider;
                _aboutWindow = aboutWindow;
                DebugController = debugController;
                TypeFinder = typeFinder;
                // A failure in this block stops the steps after it but keeps the fields and
                // statics already assigned above.
                try
                {
                    WarnUserIfTempFolderFull();
                    // Catches unhandled exceptions on the dispatcher of the thread running the
                    // constructor; Dispose unsubscribes from that same instance.
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    _dispatcher.UnhandledException += Application_DispatcherUnhandledException;
                    // Clearing first leaves the process with only the default listener, whatever
                    // was registered before.
                    Trace.Listeners.Clear();
                    Trace.Listeners.Add(new DefaultTraceListener());

                    AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                    CheckLicenseAndInitialize(textViewVirtualExtension);

                    startableServicesHandler.StartServices();
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogException(new SolvaVexException("Exception occurred during initialization", e, SolvaVexException.ReportingSettingEnum.DontShowUser));
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void TaskSchedulerUnobservedException(object sender, UnobservedTaskExceptionEventArgs e)
        {
        }


        #region LiteVersion related release addins
        public static ISimplifyContextMenuFactory SimplifyContextMenuFactory { get; private set; }
        public static ViewModelLocator ViewModelLocator { get; private set; }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckLicenseAndInitialize(IVsTextViewVirtualExtension textViewVirtualExtension)
        {
                LicenseAndTrialData.Instance.CheckLoggedInOnStartup();

                // The trial window is shown at most once this way: IsLicenseReminderOn is then
                // saved as false, so later startups skip it.
                if (LicenseAndTrialData.Instance.IsExpired && ElviRioSettings.Default.IsLicenseReminderOn)
                {
                    _aboutWindow.ShowTrialWindow();
                    ElviRioSettings.Default.IsLicenseReminderOn = false;
                    ElviRioSettings.Default.Save();
                }

                InitializeElviRioServices(textViewVirtualExtension);
        }

        private void InitializeElviRioServices(IVsTextViewVirtualExtension textViewVirtualExtension)
        {
            VisualStudioEvents.StartListeningToEvents();
            // Commands are created only after the license check; GetCommands returns null until
            // this line has run.
            _commands = _commandsProvider.CreateCommands();

            Logger.SolvaVex.Debug(ElviRioSettings.Default.CustomExpressions);
            Logger.SolvaVex.Debug(ElviRioSettings.Default.StarredItems);
        }

        /// <summary>
        /// Global dispatcher exception handler
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender,
                                                              DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled marks the exception as dealt with, so the dispatcher keeps running
            // instead of rethrowing it; the exception is only logged, not shown.
            EarlyExceptionHandling(new SolvaVexException("Exception caught in Dispatcher global handler", e.Exception, SolvaVexException.ReportingSettingEnum.DontShowUser));

            e.Handled = true;
        }

        /// <summary>
        /// Answers only a request for this exact assembly's full name, then unsubscribes itself, so
        /// each subscription resolves at most one request. Any other name returns null so the
        /// runtime keeps looking.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            Assembly assemblyToReturn = null;
            try
            {
                var executingAssembly = Assembly.GetExecutingAssembly();
                Logger.SolvaVex.Debug("Received request to resolve assembly: " + args.Name);
                if (executingAssembly.FullName == args.Name)
                {
                    Logger.SolvaVex.DebugFormat("Received assembly matches executing assembly: {0}", executingAssembly.FullName);
                    AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                    assemblyToReturn = executingAssembly;
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
            return assemblyToReturn;
        }

        /// <summary>
        /// Path.GetTempFileName creates a real empty file and throws IOException when it cannot,
        /// which is taken to mean the temp folder is full. The probe file is deleted in the finally
        /// block.
        /// </summary>
        private static void WarnUserIfTempFolderFull()
        {
            string tempFilePath = null;
            try
            {
                tempFilePath = Path.GetTempFileName();
            }
            catch (IOException)
            {
                const string warning = "The Temporary Folder is full.";
                const string warningMessage = "SolvaVex has detected that the Windows Temporary Folder is full. \n" +
                                              "This may prevent SolvaVex from functioning correctly.\n" +
                                              "Please delete old files in your temporary folder (%TEMP%) and restart Visual Studio.";
                Logger.SolvaVex.Warn(warning);
                SolvaVexMessageBoxWindow.Show(warning, warningMessage, null, null, MessageBoxButton.OK);
            }
            finally
            {
                if (tempFilePath != null)
                {
                    File.Delete(tempFilePath);
                }
            }
        }


        public IEnumerable<MenuCommand> GetCommands()
        {
            return _commands;
        }


        #region Exception Handling

        public static void EarlyExceptionHandling(Exception e)
        {
            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to initialize package", e);
        }


        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unsubscribing a handler that was never added does nothing; any exception raised here is
        /// logged rather than thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_dispatcher != null)
                {
                    _dispatcher.UnhandledException -= Application_DispatcherUnhandledException;
                }
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                _startableServicesHandler.Dispose();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        #endregion
    }
}
