using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DebuggerShared;
using DebuggerShared.Misc;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Guard = DebuggerShared.Misc.Guard;

namespace SafeDebuggerShared.Helpers.License
{
    internal class EncryptedSettingsProvider : SettingsProvider
    {
        private const string _settingAttributeName = "Name";
        private const string _settingNodeName = "Setting";
        private const string _settingRootName = "Settings";

        private static readonly AESEncryption _encryptor;
        private static readonly string _storagePath;

        private XElement _settingsRoot;

        /// <summary>
        /// Initializes the <see cref="EncryptedSettingsProvider"/> class.
        /// </summary>
        static EncryptedSettingsProvider()
        {
            _encryptor = new AESEncryption();
            _storagePath = Path.Combine(Consts.SettingsFolder, "Settings.dat");
        }

        #region Overrides

        public override string ApplicationName
        {
            get { return "SolvaVex"; }
            set { }
        }

        /// <summary>
        /// Initializes the service provider.
        /// </summary>
        /// <param name="name">The name of the provider instance to initialize.</param>
        /// <param name="config">The configuration values for the provider instance.</param>
        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(ApplicationName, config);
        }

        /// <summary>
        /// Retrieves all value that matches the SettingsContext and SettingsPropertyCollection parameters.
        /// </summary>
        /// <param name="context">A SettingsContext describing the current application use.</param>
        /// <param name="collection">A SettingsPropertyCollection containing name and type information for the application settings of interest.</param>
        /// <returns></returns>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context,
                                                                          SettingsPropertyCollection collection)
        {
            if (_settingsRoot == null)
            {
                _settingsRoot = LoadSettingsFile();
                if (_settingsRoot == null)
                {
                    Logger.SolvaVex.Warn("Unable to load the settings file due to error, or it being missing. Creating a new one.");
                    _settingsRoot = new XElement(_settingRootName);
                }
            }

            var returnCollection = new SettingsPropertyValueCollection();
            foreach (SettingsProperty setting in collection)
            {
                returnCollection.Add(GetValue(_settingsRoot, setting));
            }

            return returnCollection;
        }

        /// <summary>
        /// Persistently stores the settings associated with key and user in SettingsContext.
        /// </summary>
        /// <param name="context">A SettingsContext describing the current application use.</param>
        /// <param name="collection">A SettingsPropertyValueCollection containing the name, value, and other details about the application setting to store.</param>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            #region Protection
            // protect against saving settings before they are loaded
            // this ensures the internal collections of ElviRioSettings is not null and an empty collection instead
            Guard.Assert(ElviRioSettings.Default.CustomExpressions != null, "CustomExpressions can never be null");
            Guard.Assert(ElviRioSettings.Default.StarredItems != null, "StarredItems can never be null");
            Guard.Assert(ElviRioSettings.Default.UsageStatistics != null, "UsageStatistics can never be null");
            #endregion

            if (_settingsRoot == null)
            {
                _settingsRoot = LoadSettingsFile();
                if (_settingsRoot == null)
                {
                    Logger.SolvaVex.Warn("Unable to load the settings file due to error, or it being missing. Creating a new one.");
                    _settingsRoot = new XElement(_settingRootName);
                }
            }

            foreach (SettingsPropertyValue setting in collection)
            {
                SetValue(_settingsRoot, setting);
            }

            #region Make sure folder exists
            if (!File.Exists(_storagePath))
            {
                var directoryPath = Path.GetDirectoryName(_storagePath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }
            #endregion

            var xmlString = _settingsRoot.ToString();
            var encryptedSettings = _encryptor.Encrypt(xmlString);
            File.WriteAllBytes(_storagePath, encryptedSettings);
        }

        #endregion

        /// <summary>
        /// Retrieves a specific XML element of a setting.
        /// </summary>
        /// <param name="settingsRoot">The settings root element.</param>
        /// <param name="settingName">The name of the setting.</param>
        /// <returns></returns>
        private static XElement GetSettingNode(XElement settingsRoot, string settingName)
        {
            if (settingsRoot == null)
            {
                throw new ArgumentNullException("settingsRoot");
            }

            return settingsRoot
                .Elements(_settingNodeName)
                .Select(xmlSetting => new { xmlSetting, nameAttribute = xmlSetting.Attribute(_settingAttributeName) })
                .Where(a => a.nameAttribute != null && a.nameAttribute.Value == settingName)
                .Select(a => a.xmlSetting)
                .FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a value from the inner XML settings collection.
        /// </summary>
        /// <param name="settingsRoot">The XML root element that holds the value.</param>
        /// <param name="settingProperty">The setting property to retrieve.</param>
        /// <returns></returns>
        private static SettingsPropertyValue GetValue(XElement settingsRoot, SettingsProperty settingProperty)
        {
            var result = new SettingsPropertyValue(settingProperty);
            result.IsDirty = false;
            result.SerializedValue = settingProperty.DefaultValue;

            if (settingsRoot != null)
            {
                try
                {
                    // load value from XML
                    var settingNode = GetSettingNode(settingsRoot, settingProperty.Name);
                    if (settingNode != null)
                    {
                        result.SerializedValue = settingNode.Value;
                    }
                }
                catch (Exception ex)
                {
                    Logger.SolvaVex.ErrorFormat("Failed to deserialize a setting value: {0}. Exception: {1}",
                                                                  settingProperty.Name, ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the inner XML settings collection before performing a get action.
        /// </summary>
        /// <returns></returns>
        private static XElement LoadSettingsFile()
        {
            XElement result = null;
            if (File.Exists(_storagePath))
            {
                var encryptedSettings = File.ReadAllBytes(_storagePath);
                try
                {
                    result = XElement.Parse(_encryptor.Decrypt(encryptedSettings));
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets a value on the inner XML settings collection.
        /// </summary>
        /// <param name="settingsRoot">The XML root element that holds the value.</param>
        /// <param name="settingValue">The setting value to set.</param>
        private static void SetValue(XElement settingsRoot, SettingsPropertyValue settingValue)
        {
            if (settingValue == null)
            {
                throw new ArgumentNullException("settingValue");
            }

            if (settingsRoot == null)
            {
                throw new ArgumentNullException("settingsRoot");
            }

            var settingNode = GetSettingNode(settingsRoot, settingValue.Name);
            if (settingNode == null)
            {
                settingNode = new XElement(_settingNodeName, new XAttribute(_settingAttributeName, settingValue.Name));
                settingsRoot.Add(settingNode);
            }

            if (settingValue.SerializedValue != null)
            {
                settingNode.SetValue(settingValue.SerializedValue);
            }
        }
    }
}
