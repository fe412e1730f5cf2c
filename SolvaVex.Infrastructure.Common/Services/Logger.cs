/*
 * Builds one log4net logger on a background task and hands it out through the SolvaVex property,
 * which blocks on that task. Setup creates the log folder, deletes files in it that were last
 * written more than 30 days ago, then configures log4net from an XML file beside the assembly.
 * That file is ElviRio.config unless SetLog4NetConfigFile named another one before setup started.
 * A setup failure shows a message box but still yields a logger.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using log4net.Config;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>
    /// Log facility
    /// 
    /// configure by ElviRio.config
    /// </summary>
    public static class Logger
    {
        private const int LogRetentionInDays = 30;
        /// <summary>
        /// Holds the setup task; once it has started it is never replaced, so a later config file
        /// change has no effect.
        /// </summary>
        private static Task<ILog> _solvaVex;
        private static string _log4netAlternateConfigFile;
        private static readonly object _initLock = new object();

        public static void InitializeLoggerInBackground()
        {
            lock (_initLock)
            {
                if (_solvaVex == null)
                {
                    _solvaVex = Task.Run(() => InstantiateLogger(), CancellationToken.None);
                }
            }
        }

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
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load log4net - Logging is disabled: " + ex, "SolvaVex", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            // Reached even after a failure, so the property returns a logger instead of throwing
            // for setup errors caught above.
            return LogManager.GetLogger(ozLoggerName);
        }

        private static void ClearOldLogFiles(string logFolder)
        {
            try
            {
                var log4netFilePaths = Directory.GetFiles(logFolder);

                foreach (string filePath in log4netFilePaths)
                {
                    var fileInfo = new FileInfo(filePath);
                    var timeSpan = DateTime.Now.Subtract(fileInfo.LastWriteTime);
                    // TimeSpan.Days counts whole days, so a file written 30.9 days ago gives 30
                    // and is kept; deletion starts at 31 full days.
                    if (timeSpan.Days > LogRetentionInDays)
                    {
                        // we want to ignore error of deleting files since there might be some issues due to security
                        try
                        {
                            // The inner try keeps one undeletable file from stopping the rest; the
                            // outer try covers listing the folder.
                            File.Delete(filePath);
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

        private static void ConfigureLog4NetFromXml(string fullConfigFileName)
        {
            if (File.Exists(fullConfigFileName))
            {
                XmlConfigurator.Configure(new FileInfo(fullConfigFileName));
            }
            else
            {
                // The exception sends a missing file to the message box in ConfigureLogging.
                throw new FileNotFoundException(string.Format("Failed to found config file: {0}", fullConfigFileName));
            }
        }

        public static string PrivatizeString(string possiblyConfidential)
        {
            // Only the hash code is logged, so the same text gives the same number within one
            // process and entries can be correlated without showing the text. The input must not
            // be null.
            return string.Format("(hidden #{0})", possiblyConfidential.GetHashCode());
        }

        public static ILog SolvaVex
        {
            get
            {
                InitializeLoggerInBackground();
                // Result blocks until setup finishes; an exception thrown inside InstantiateLogger
                // surfaces here wrapped in an AggregateException.
                return _solvaVex.Result;
            }
        }

        private static ILog InstantiateLogger()
        {
            var pathByType = Consts.GetAssemblyPathByType(typeof(Logger));
            if (pathByType == null)
            {
                throw new ApplicationException("Failed to initialized SolvaVex looger");
            }

            return ConfigureLogging(Path.Combine(pathByType,
                _log4netAlternateConfigFile ?? @"ElviRio.config"), Consts.LogFolder, "ElviRioLogger");
        }

        public static void SetLog4NetConfigFile(string log4netAlternateConfigFile)
        {
            // The name is read only when the setup task runs, so it must be set before the first
            // initialization to take effect.
            _log4netAlternateConfigFile = log4netAlternateConfigFile;
        }
    }
}
