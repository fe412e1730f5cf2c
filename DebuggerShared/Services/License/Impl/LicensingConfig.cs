/*
 * Keeps the licensing values as properties backed by named values under a per-user registry
 * subkey. Each setter first writes the new value to the registry under its own property name and
 * then updates the field, so stored values follow every assignment, while assigning null changes
 * only the field. The constructor loads all values through those same setters, or creates the
 * subkey filled with empty values when it is missing. Reset writes empty values back, and Delete
 * removes the whole subkey.
 */
using DebuggerShared.Services.License.Infra;
using Microsoft.Win32;
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.Runtime.CompilerServices;

namespace DebuggerShared.Services.License.Impl
{
    class LicensingConfig : ILicensingConfiguration
    {
        const string userRoot = "HKEY_CURRENT_USER";
        const string subkey = "SolvaVex";
        /// <summary>
        /// Full path for the static Registry.SetValue; loading opens the same key relative to
        /// Registry.CurrentUser.
        /// </summary>
        const string SolvaVexKey = userRoot + "\\" + subkey;

        private string _firstName;
        public string FirstName
        {
            get => _firstName;
            set
            {
                SaveConfigValue(value);
                _firstName = value;
            }
        }

        private string _lastName;
        public string LastName
        {
            get => _lastName;
            set
            {
                SaveConfigValue(value);
                _lastName = value;
            }
        }

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                SaveConfigValue(value);
                _email = value;
            }
        }

        private string _organizationName;
        public string OrganizationName
        {
            get => _organizationName;
            set
            {
                SaveConfigValue(value);
                _organizationName = value;
            }
        }

        private string _organizationId;
        public string OrganizationId
        {
            get => _organizationId;
            set
            {
                SaveConfigValue(value);
                _organizationId = value;
            }
        }

        /// <summary>
        /// A byte array is written as a binary registry value, and LoadValues casts it back to
        /// byte[].
        /// </summary>
        private byte[] _serverResponseBlob;
        public byte[] ServerResponseBlob
        {
            get => _serverResponseBlob;
            set
            {
                SaveConfigValue(value);
                _serverResponseBlob = value;
            }
        }

        private string _machineId;
        public string MachineId
        {
            get => _machineId;
            set
            {
                SaveConfigValue(value);
                _machineId = value;
            }
        }

        private string _machineSecret;
        public string MachineSecret
        {
            get => _machineSecret;
            set
            {
                SaveConfigValue(value);
                _machineSecret = value;
            }
        }

        private string _subscriptionEndDate;
        public string SubscriptionEndDate
        {
            get => _subscriptionEndDate;
            set
            {
                SaveConfigValue(value);
                _subscriptionEndDate = value;
            }
        }

        /// <summary>
        /// A load failure is only logged; any property not loaded by then stays null.
        /// </summary>
        public LicensingConfig()
        {
            try
            {
                LoadValues();
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Error("Failed to load license config values: ", ex);
            }
        }

        /// <summary>
        /// CallerMemberName supplies the name of the calling property, so the MachineId setter
        /// writes a value named "MachineId". Null is skipped, so the registry keeps its previous
        /// value.
        /// </summary>
        private void SaveConfigValue(object value, [CallerMemberName] string propertyName = null)
        {
            try
            {
                if (value != null)
                {
                    Registry.SetValue(SolvaVexKey, propertyName, value);
                }
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Error("Failed to save license config value: ", ex);
            }
        }

        private void LoadValues()
        {
            // Because loading goes through the setters, every value read here is written straight
            // back to the same key.
            using (var solvaVexKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subkey, true))
            {
                if (solvaVexKey != null)
                {
                    // A stored value of another registry type makes the cast throw; the
                    // constructor catches it, and the properties after it are left unloaded.
                    ServerResponseBlob = (byte[])solvaVexKey.GetValue(nameof(ServerResponseBlob), null);
                    MachineSecret = (string)solvaVexKey.GetValue(nameof(MachineSecret), null);
                    MachineId = (string)solvaVexKey.GetValue(nameof(MachineId), null);
                    FirstName = (string)solvaVexKey.GetValue(nameof(FirstName), null);
                    LastName = (string)solvaVexKey.GetValue(nameof(LastName), null);
                    Email = (string)solvaVexKey.GetValue(nameof(Email), null);
                    OrganizationName = (string)solvaVexKey.GetValue(nameof(OrganizationName), null);
                    OrganizationId = (string)solvaVexKey.GetValue(nameof(OrganizationId), null);
                    SubscriptionEndDate = (string)solvaVexKey.GetValue(nameof(SubscriptionEndDate), null);
                }
                else
                {
                    // On first run the key is created with empty values, while the in-memory
                    // properties stay null until they are assigned.
                    var newSubKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subkey);
                    newSubKey.SetValue(nameof(ServerResponseBlob), new byte[0]);
                    newSubKey.SetValue(nameof(MachineSecret), "");
                    newSubKey.SetValue(nameof(MachineId), "");
                    newSubKey.SetValue(nameof(FirstName), "");
                    newSubKey.SetValue(nameof(LastName), "");
                    newSubKey.SetValue(nameof(Email), "");
                    newSubKey.SetValue(nameof(OrganizationName), "");
                    newSubKey.SetValue(nameof(OrganizationId), "");
                    newSubKey.SetValue(nameof(SubscriptionEndDate), "");
                    newSubKey.Close();
                }
            }
        }

        /// <summary>
        /// Empty values are used instead of null because SaveConfigValue skips nulls.
        /// OrganizationId is not among the values set here, so it keeps its stored value.
        /// </summary>
        public void Reset()
        {
            ServerResponseBlob = new byte[0];
            MachineSecret = "";
            MachineId = "";
            FirstName = "";
            LastName = "";
            Email = "";
            OrganizationName = "";
            SubscriptionEndDate = "";
        }

        public void Delete()
        {
            // Passing false means a missing subkey raises no exception; the in-memory properties
            // keep their current values.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(subkey, false);
        }
    }
}
