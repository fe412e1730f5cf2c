/*
 * Checks for a newer build in the background at startup and offers to run the downloaded installer
 * when Visual Studio shuts down. Start queues InitializeInBackground only when automatic updates
 * are allowed; that method attaches the shutdown handlers, then takes a machine-wide named mutex
 * so only one instance downloads at a time. TryGetNewerVersion reads the latest version number
 * from a remote text file, downloads the setup when it is newer and not already on disk, and sets
 * the static _downloadedSuccessfully flag. On BeginShutdown, if this is the only devenv process, a
 * download succeeded and Windows is not ending the session, the user is asked whether to run the
 * setup.
 */
namespace DebuggerShared.Services
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using DebuggerShared.Services.ErrorNotification;
    using Extension_Methods;
    using Extension_Methods.DotNet_Extensions;
    using Helpers;
    using Helpers.Exceptions;
    using SolvaVex.Infrastructure.Common;
    using SolvaVex.Infrastructure.Common.Services;
    using Visualizer.Dialogs;

    /// <summary>
    /// Service to check for updates from remote website and notify user in case we have a newer version.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VersionUpdateService : IStartable
    {
        /// <summary>
        /// Local installer path in the settings folder; the extension is exe when PreVS15 is true
        /// and vsix otherwise.
        /// </summary>
        private static readonly string _localSetupPath = Path.Combine(Consts.SettingsFolder, "LatestSolvaVexSetup." + (VisualStudioServices.PreVS15 ? "exe" : "vsix"));

        /// <summary>
        /// Written by the background download thread and read by the shutdown handler on another
        /// thread.
        /// </summary>
        private static bool _downloadedSuccessfully;
        /// <summary>
        /// Set when Windows signals the session is ending; it blocks the setup prompt during logoff
        /// or shutdown.
        /// </summary>
        private static bool _shutdownPending;
        /// <summary>
        /// Named, so every process on the machine that opens the same name shares it; no one owns
        /// it on creation.
        /// </summary>
        private static readonly Mutex _singleDownloadMutex = new Mutex(initiallyOwned: false, name: "SolvaVex download process mutex");

        /// <summary>
        /// The download link and the version file both differ between PreVS15 and later builds.
        /// </summary>
        private static string LatestVersionDownloadPath => VisualStudioServices.PreVS15 ? $"https://www.updates.example/download/eap" : $"https://www.updates.example/download/eap_2017";

        private static string LatestVersionNumberRemoteFile => VisualStudioServices.PreVS15 ? $"https://downloads.updates.example/files/eap.txt" : $"https://downloads.updates.example/files/eap_2017.txt";

        private static void InitializeInBackground(object state)
        {
            // Handlers are attached before the mutex wait, so shutdown events are seen even while
            // this thread is still waiting.
            VisualStudioEvents.BeginShutdown += VisualStudioEvents_BeginShutdown;
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;

            bool hasHandle = false;
            try
            {
                // Waits up to 10 minutes for another instance's download to finish; on timeout
                // this instance skips the check entirely.
                hasHandle = _singleDownloadMutex.WaitOne(TimeSpan.FromMinutes(10), exitContext: false);
            }
            catch (AbandonedMutexException ex)
            {
                Logger.SolvaVex.Info("_singleDownloadMutex mutex was released by abandoning", ex);
                // An abandoned mutex is still acquired by this thread, so it counts as owned and
                // is released below.
                hasHandle = true;
            }

            if (hasHandle)
            {
                try
                {
                    TryGetNewerVersion();
                }
                finally
                {
                    // Released only when acquired, since releasing a mutex this thread does not
                    // own throws.
                    _singleDownloadMutex.ReleaseMutex();
                }
            }
            else
            {
                Logger.SolvaVex.Info("Another SolvaVex instance is downloading. Download won't start.");
            }
        }

        public void Start()
        {
            var elviRioSettings = ElviRioSettings.Default;
            // With updates disabled nothing is queued and no shutdown handlers are attached.
            if (elviRioSettings.IsAllowAutomaticUpdates == false)
                return;

            ThreadPoolUtils.SafeQueueUserWorkItem(InitializeInBackground);
        }

        public bool CanWaitForIdle
        {
            get { return false; }
        }

        private static void TryGetNewerVersion()
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    // Example: a remote text of SolvaVex_1.2.3.exe trims to 1.2.3, which is
                    // compared with the running version from Consts.VersionNumeric.
                    var latestVersion = TryParseVersionString(webClient.DownloadString(LatestVersionNumberRemoteFile));
                    var currentVersion = new Version(Consts.VersionNumeric);

                    if (latestVersion > currentVersion)
                    {
                        // An existing local file whose size matches the remote one is reused
                        // instead of downloading again.
                        if (IsAlreadyDownloadedSuccessfully())
                        {
                            Logger.SolvaVex.Info("Setup already downloaded");
                            _downloadedSuccessfully = true;
                        }
                        else
                        {
                            DownloadLatestVersion();
                            // The size check is repeated after downloading; a mismatch leaves
                            // _downloadedSuccessfully false, so no setup is offered at shutdown.
                            if (IsAlreadyDownloadedSuccessfully())
                            {
                                _downloadedSuccessfully = true;
                            }
                        }
                    }
                }
            }
            catch (TimeoutException ex)
            {
                Logger.SolvaVex.Warn("Timed out: ", ex);
            }
            catch (WebException ex)
            {
                Logger.SolvaVex.Warn("Failed to download newer version: ", ex);
            }
            catch (Exception ex)
            {
                // Timeouts and web errors are logged as warnings and anything else goes to the
                // error logger, so nothing escapes the background thread.
                ErrorNotificationLogger.LogException(ex);
            }
        }

        private static Version TryParseVersionString(string installerFileName)
        {
            try
            {
                // Strips the installer-name prefix and suffixes so only the dotted version
                // remains; a plain version string passes through unchanged.
                var trimmed = installerFileName.Replace(".exe", String.Empty)
                              .Replace("SolvaVex_", String.Empty)
                              .Replace("_FOR_VS2017.vsix", String.Empty);
                return new Version(trimmed);
            }
            catch (Exception ex)
            {
                // Parse failures become a SolvaVexException marked DontShowUser, which
                // TryGetNewerVersion's general handler logs.
                throw new SolvaVexException("Unable to parse version string: " + installerFileName, ex, SolvaVexException.ReportingSettingEnum.DontShowUser);
            }
        }

        private static bool IsAlreadyDownloadedSuccessfully()
        {
            var result = false;

            if (File.Exists(_localSetupPath))
            {
                // Compares byte lengths, not contents: the remote length is the Content-Length of
                // the address the download link resolves to.
                var localFileSize = GetLocalFileSize(_localSetupPath);
                var remoteFileSize = GetRemoteFileSize(GetRemoteLatestPath());

                Logger.SolvaVex.InfoFormat("Local file hash: {0}", localFileSize);
                Logger.SolvaVex.InfoFormat("Remote file hash: {0}", remoteFileSize);

                if (localFileSize == remoteFileSize)
                {
                    Logger.SolvaVex.Info("Hashes match");
                    result = true;
                }
            }
            return result;
        }

        private static void DownloadLatestVersion()
        {
            if (File.Exists(_localSetupPath))
            {
                // Any earlier file is removed first, so the existence check after the download
                // reflects this attempt only.
                File.Delete(_localSetupPath);
            }

            using (var client = new ExtendedWebClient())
            {
                Logger.SolvaVex.InfoFormat("Downloading latest version from: {0}", LatestVersionDownloadPath);
                client.DownloadFile(LatestVersionDownloadPath, _localSetupPath);
            }

            if (File.Exists(_localSetupPath) == false)
            {
                throw new IOException("Failed to locate the latest version file on the drive at: " + _localSetupPath);
            }
        }

        private static bool IsSingleDevEnvInstance()
        {
            const string procName = "devenv";

            // Counts every process named devenv, including this one, so 1 means no other Visual
            // Studio is running.
            var count = System.Diagnostics.Process.GetProcessesByName(procName).Count();
            Logger.SolvaVex.InfoFormat("Amount of running Visual Studio instances: {0}", count);
            return count == 1;
        }

        private static string GetRemoteLatestPath()
        {
            using (var client = new ExtendedWebClient())
            using (client.OpenRead(LatestVersionDownloadPath))
            {
                // The address the client reports after opening the download link is what the size
                // lookup queries.
                var pathUri = client.ResponseUri.AbsoluteUri;

                Logger.SolvaVex.InfoFormat("Remote latest path: {0}", pathUri);
                return pathUri;
            }
        }

        private static long GetRemoteFileSize(string remoteSetupPath)
        {
            using (var client = new WebClient())
            {
                // The stream is opened only to get the response headers; the body is disposed
                // unread.
                using (client.OpenRead(remoteSetupPath))
                {
                    // ReSharper disable once AssignNullToNotNullAttribute
                    return Convert.ToInt64(client.ResponseHeaders["Content-Length"]);
                }
            }
        }

        private static long GetLocalFileSize(string fileName)
        {
            try
            {
                var fileInfo = new FileInfo(fileName);
                return fileInfo.Length;
            }
            catch (IOException ex)
            {
                Logger.SolvaVex.Warn("Failed to access the setup file: {0}. This can happen for various reason: " + ex, ex);
                // -1 never equals a valid Content-Length, so an unreadable local file forces a
                // fresh download.
                return -1;
            }
        }

        private static void VisualStudioEvents_BeginShutdown(object sender, System.EventArgs e)
        {
            // Settings are checked again here, so disabling updates during the session also
            // suppresses the prompt.
            if (ElviRioSettings.Default.IsAllowAutomaticUpdates == false)
                return;

            Logger.SolvaVex.InfoFormat("Visual Studio is shutting down. Downloaded succesfully: {0}. Shutdown pending: {1}", _downloadedSuccessfully, _shutdownPending);

            // The prompt appears only for the last running instance, after a successful download,
            // and not while Windows is ending the session.
            if (IsSingleDevEnvInstance() && _downloadedSuccessfully && !_shutdownPending)
            {
                try
                {
                    Logger.SolvaVex.Info("Executing setup process");

                    // asking for permission to execute the setup
                    var result = new UpdateWindow().ShowDialog();

                    // if the user press "Yes", we start the setup
                    if (result == true)
                    {
                        // Launches the downloaded file through its shell association; a failure is
                        // only logged.
                        System.Diagnostics.Process.Start(_localSetupPath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.SolvaVex.Warn("Failed to launch setup", ex);
                }
            }
        }

        private static void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            Logger.SolvaVex.Info("Windows is shutting down/logging off");
            // If this arrives before BeginShutdown, the flag keeps the setup prompt from
            // appearing.
            _shutdownPending = true;
        }
    }
}
