/*
 * Takes a license key pasted by the user, decodes it from compressed Base64 text and writes the
 * result to the license file. It then asks the license data whether an offline license is now in
 * effect. On success it thanks the user, records a telemetry action carrying an MD5 hash of the
 * key, and closes. Otherwise LicenseFailed shows either an upgrade notice or an invalid-key
 * message and invalidates the license. Decoding and other errors are logged without the error UI
 * and go the same way, except a missing file, which asks for a reinstall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using JetBrains.Annotations;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using Rhino.Licensing;
using SafeDebuggerShared.Helpers.License;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Visualizer.Dialogs
{
    public partial class RegisterWindow
    {
        private readonly ILicenseData _licenseData;
        private ITrialData _trialData;

        internal RegisterWindow(ILicenseData licenseData)
        {
            _licenseData = licenseData;
            // Precondition: the license data passed in must also implement ITrialData, or this
            // cast throws InvalidCastException. The trial view is used only for the expiry check
            // in the upgrade notice.
            _trialData = (ITrialData)licenseData;

            InitializeComponent();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var licenseString = LicenseTextBox.Text.Trim();
                
                // If decoding throws, the general catch below reports an invalid key, passing
                // empty text.
                var decompressedLicense = Compression.DecompressStringFromBase64(licenseString);
                
                // The folder has to exist first, because File.WriteAllText does not create missing
                // directories.
                if (!Directory.Exists(Consts.SettingsFolder))
                {
                    Directory.CreateDirectory(Consts.SettingsFolder);
                }

                if (string.IsNullOrEmpty(licenseString))
                {
                    SolvaVexMessageBoxWindow.Show(@"Missing fields", @"Please enter your license key.", MessageBoxButton.OK);
                    return;
                }

                // Overwrites any earlier license file before the license state is read below.
                File.WriteAllText(Consts.LicenseFile, decompressedLicense);

                if (_licenseData.IsLicensedOffline)
                {
                    SolvaVexMessageBoxWindow.Show(@"Thank you for using SolvaVex!",
                                                @"SolvaVex is now registered. Thank you for your support!",
                                                MessageBoxButton.OK);

                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.LicenseAccepted,
                                                                   new Dictionary<string, string> { { "License", licenseString.CalculateMD5Hash() } });

                    Close();
                    return;
                }
                
                // Reached when the written file does not yield an offline license. The decoded
                // text is passed on so LicenseFailed can choose its message.
                LicenseFailed(decompressedLicense);
            }
            catch (FileNotFoundException ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("licensing check failed", ex);
                Logger.SolvaVex.Error("Failed to find license related file: " + ex.FileName, ex);

                SolvaVexMessageBoxWindow.Show(@"License validation failed",
                                            @"Required SolvaVex files were not found. Please re-install SolvaVex.",
                                            MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("licensing check failed", ex);
                Logger.SolvaVex.Warn(string.Concat("Failed to validate license: ", ex), ex);

                // Empty text can never contain the marker, so this path always shows the generic
                // invalid-key message.
                LicenseFailed("");
            }
        }

        /// <summary>
        /// Whichever message is shown, the license is invalidated afterwards. The argument must not
        /// be null, since Contains is called on it.
        /// </summary>
        public void LicenseFailed(string decompressedLicense)
        {
            // Decoded text that contains this fixed timestamp gets the upgrade notice instead of
            // the invalid-key message.
            if (decompressedLicense.Contains("3000-01-01T00:00:00.0000000"))
            {
                SolvaVexMessageBoxWindow.Show(title: "SolvaVex",
                                            text: GetUpgradeNotice(),
                                            button: MessageBoxButton.OK);
            }
            else
            {
                SolvaVexMessageBoxWindow.Show("License validation failed",
                                            "Invalid license details. Please make sure you copied the license data correctly.",
                                            MessageBoxButton.OK);
            }

            LicenseAndTrialData.InvalidateLicense();
        }

        private string GetUpgradeNotice()
        {
            var stringBuilder = new StringBuilder("You are trying to enter an SolvaVex v2.0 license key into SolvaVex v3.0." + Environment.NewLine + Environment.NewLine);

            // The trial sentence is added only while the trial has not expired; the rest of the
            // notice is always the same.
            if (!_trialData.IsExpired)
            {
                stringBuilder.AppendLine("Good news! You're still on your free trial period, so enjoy trying out SolvaVex v3.0!");
            }

            stringBuilder.AppendLine();
            stringBuilder.AppendLine("As an existing customer, you can upgrade to v3.0 and get 6 more months for FREE, and then up to 55% life-time discount for you and your colleagues.");

            stringBuilder.AppendLine();

            stringBuilder.AppendLine("To upgrade, redeem your unique upgrade coupon which you received via email, or contact sales@vendor.example");

            return stringBuilder.ToString();
        }
    }
}
