/*
 * Reads two on/off settings from the IDE's user settings registry under the trace-log options
 * page. Both return false outright when the IDE properties report no support. A missing or
 * unopenable key counts as enabled for IsIntelliTraceEnabled but as off for IsInstrumentationOn,
 * and a present key with an empty value throws InvalidOperationException.
 */
using System;
using Microsoft.Win32;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.Infrastructure.Common.Interop
{
    public class IntelliTraceSettings
    {
        private readonly IVsProperties _vsProperties;

        public IntelliTraceSettings(IVsProperties vsProperties)
        {
            _vsProperties = vsProperties;
        }

        public bool IsIntelliTraceEnabled()
        {
            if (!_vsProperties.SupportsIntelliTrace())
            {
                return false;
            }

            // A null key in a using block is allowed; Dispose is simply skipped.
            using (var settingKey = OpenRegistryKey())
            {
                if (settingKey == null)
                {
                    // if we cant find the reg key we assume 
                    // everything is just fine and let it run without intelliTrace

                    return true;
                }

                // ProteusEnabled takes priority, and IntelliTraceEnabled is read only when the
                // first value is absent. Both must be stored as strings, since casting another
                // registry type throws InvalidCastException.
                var intelliTraceSettingAsString = (string) settingKey.GetValue("ProteusEnabled") ??
                                                  (string) settingKey.GetValue("IntelliTraceEnabled");
                if (string.IsNullOrWhiteSpace(intelliTraceSettingAsString))
                {
                    throw new InvalidOperationException("Unable to read IntelliTraceEnabled setting from registry");
                }

                // Convert.ToBoolean accepts "True" or "False" in any case; any other text throws
                // FormatException.
                return Convert.ToBoolean(intelliTraceSettingAsString);
            }
        }

        public bool IsInstrumentationOn()
        {
            if (!_vsProperties.SupportsIntelliTrace())
            {
                return false;
            }

            using (var settingKey = OpenRegistryKey())
            {
                if (settingKey == null)
                {
                    return false;
                }

                var readIntelliTrace =
                    (string) settingKey.GetValue("EnableInstrumentation");

                if (string.IsNullOrWhiteSpace(readIntelliTrace))
                {
                    throw new InvalidOperationException(
                        "Unable to read EnableInstrumentation setting from registry");
                }

                return Convert.ToBoolean(readIntelliTrace);
            }
        }

        private RegistryKey OpenRegistryKey()
        {
            try
            {
                // OpenSubKey returns null when the subkey does not exist, and any exception is
                // also mapped to null below.
                return _vsProperties.UserSettingsRoot.OpenSubKey(
                    @"DialogPage\Microsoft.VisualStudio.TraceLogPackage.ToolsOptionGeneral");
            }
            catch (Exception)
            {
                // there was an issue with registry key - we will return null as if 
                // all is perfect...
            }

            return null;
        }
    }
}
