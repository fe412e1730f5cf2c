using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DebuggerShared.Services.ErrorNotification;
using log4net;
using log4net.Appender;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The package sets its logger up at start from the ElviRio.config shipped beside the assemblies: the
    /// ElviRioLogger writes into a log file and hands what it logs to the ErrorNotificationLogger appender (error
    /// notification and report; its ErrorOccured is what the Simplify tracer listens to). Logger's own reading of
    /// the file (ConfigureLog4NetFromXml) is called directly: the setup around it reads Consts, whose WPF colours
    /// mono can't load, and the appender's Append names WPF's Window, so mono can't run it either.
    /// </summary>
    public class ErrorNotificationTests
    {
        [Fact]
        public void The_shipped_configuration_gives_the_logger_its_file_and_the_error_notification_appender()
        {
            var config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElviRio.config"); // beside the assemblies
            typeof(Logger).GetMethod("ConfigureLog4NetFromXml", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { config });
            var logger = (log4net.Repository.Hierarchy.Logger)LogManager.GetLogger("ElviRioLogger").Logger;

            Assert.True(logger.IsEnabledFor(log4net.Core.Level.Error));
            Assert.Contains(logger.Appenders.OfType<FileAppender>(), a => a.File.EndsWith(@"SolvaVex\Logs\ElviRio.log"));
            Assert.Contains(logger.Appenders.OfType<ErrorNotificationLogger>(), a => a.Threshold == log4net.Core.Level.Error);
        }
    }
}
