/*
 * An error of the extension's own, carrying how it is reported: ErrorNotificationLogger shows it
 * to the user and sends it, or only one of them, by its ReportingSetting.
 */
using System;

namespace DebuggerShared.Helpers.Exceptions
{
    public class SolvaVexException : Exception
    {
        public enum ReportingSettingEnum
        {
            Normal,
            DontShowUser,
            DontSendToFogBugzNorShowUser
        }

        public ReportingSettingEnum ReportingSetting { get; }

        public SolvaVexException(string message, Exception innerException = null, ReportingSettingEnum reportingSetting = ReportingSettingEnum.Normal)
            : base(message, innerException)
        {
            ReportingSetting = reportingSetting;
        }
    }

    /// <summary>
    /// A part of the extension failed to load; logged without interrupting the user.
    /// </summary>
    public class SolvaVexCriticalLoadFailureException : SolvaVexException
    {
        public SolvaVexCriticalLoadFailureException(Exception innerException)
            : this("SolvaVex failed to load a component", innerException)
        {
        }

        public SolvaVexCriticalLoadFailureException(string message, Exception innerException)
            : base(message, innerException, ReportingSettingEnum.DontShowUser)
        {
        }
    }
}
