/*
 * Gives the process one log4net logger, configured on a background task. The first call to
 * InitializeLoggerInBackground or to the SolvaVex property starts InstantiateLogger once. That
 * task finds the assembly folder, prepares the log folder, deletes stale log files and loads the
 * XML configuration. SolvaVex blocks until the task finishes, so the first log call can wait on
 * this setup. Configuration failures are shown in a message box and a logger is still returned,
 * but a missing assembly folder makes the task fault.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SolvaVex.Infrastructure.Common;
using log4net;
using log4net.Config;
using Task = System.Threading.Tasks.Task;

namespace SolvaVex.Infrastructure.Common.Services
{
    public static class Logger
    {
        /// <summary>
        /// The one setup task. It is null until first use and never replaced afterwards.
        /// </summary>
        static Task<ILog> _solvaVex;
        /// <summary>
        /// Read only when the background task runs, so it must be set before the first
        /// initialization to have any effect.
        /// </summary>
        private static string _log4netAlternateConfigFile;
        private static readonly object _initLock = new object();

        public static void InitializeLoggerInBackground()
        {
            // The lock makes two early callers start a single task; every later call does nothing.
            lock (_initLock)
            {
                if (_solvaVex == null)
                {
                    _solvaVex = Task.Run(() => InstantiateLogger(), CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Any failure while creating the folder, clearing old files or reading the configuration
        /// is shown to the user and then ignored. GetLogger is still called, so callers always get
        /// a logger object, configured or not.
        /// </summary>
        private static ILog ConfigureLogging(string fullConfigFileName, string logFolder, string ozLoggerName)
        {
            try
            {
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                ClearOldLogFiles(logFolder);

                ConfigureLog4NetFromXml(fullConfigFileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Failed to load log4net - Logging is disabled: " + exc, Consts.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                // logging is disabled, application should still work
            }

            return LogManager.GetLogger(ozLoggerName);
        }

        
        /// <summary>
        /// Logs only the string's hash code, never its text. A null argument throws.
        /// </summary>
        public static string PrivatizeString(string possiblyConfidential)
        {
            return string.Format("(hidden #{0})", possiblyConfidential.GetHashCode());
        }

        /// <summary>
        /// Warning! Time can be delayed in the first log function since the logger is initiated in the first demand for it.
        /// </summary>
        public static ILog SolvaVex
        {
            get
            {
                InitializeLoggerInBackground();
                // Waits for the setup task. An exception thrown inside InstantiateLogger surfaces
                // here, wrapped in an AggregateException by Result.
                return _solvaVex.Result;
            }
        }

        private static void ConfigureLog4NetFromXml(string fullConfigFileName)
        {
            if (File.Exists(fullConfigFileName))
            {
                XmlConfigurator.Configure(new FileInfo(fullConfigFileName));
            }
            else
            {
                // A missing file throws, and ConfigureLogging catches it and shows the failure.
                throw new FileNotFoundException($"Failed to found config file: {fullConfigFileName}");
            }
        }

        /// <summary>
        /// Lists only files directly in the log folder. Every failure, whether listing or deleting
        /// a single file, is swallowed so that cleanup never stops logging from starting.
        /// </summary>
        private static void ClearOldLogFiles(string logFolder)
        {

            try
            {
                string[] files = Directory.GetFiles(logFolder);
                foreach (string file in files)
                {
                    var fileInfo = new FileInfo(file);
                    var diff = DateTime.Now.Subtract(fileInfo.LastWriteTime);
                    // Compares whole days since the last write. With a limit of 30, a file is
                    // deleted once it is 31 full days old.
                    if (diff.Days > LogRetentionInDays)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        private static ILog InstantiateLogger()
        {
            string assemblyFolderPath = Consts.GetAssemblyPathByType(typeof(Logger));
            if (assemblyFolderPath == null)
            {
                // Thrown outside ConfigureLogging's catch, so it faults the task and reaches
                // whoever reads SolvaVex.
                throw new ApplicationException("Failed to initialized SolvaVex looger");
            }
            // The alternate file name, when set, replaces the default config name; either way it
            // is resolved inside the assembly's folder.
            return ConfigureLogging(Path.Combine(assemblyFolderPath, (_log4netAlternateConfigFile ?? Consts.ConfigFileName)), Consts.LogFolder, Consts.ElviRioLoggerName);
        }

        /// <summary>
        /// Sets the log4net configuration to a different file. 
        /// (will only work if this method is called before Warmup or any other method that requires the logger)
        /// </summary>
        /// <param name="log4netAlternateConfigFile">Name of the config file.</param>
        public static void SetLog4NetConfigFile(string log4netAlternateConfigFile)
        {
            _log4netAlternateConfigFile = log4netAlternateConfigFile;
        }

        private const int LogRetentionInDays = 30;
    }
}
