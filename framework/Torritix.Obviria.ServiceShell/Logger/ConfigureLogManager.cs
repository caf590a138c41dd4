using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>Logs the service keeps apart from its own log.</summary>
    public static class ConfigureLogManager
    {
        public static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService", "Log");

        /// <summary>
        /// Creates the log repository <paramref name="repository"/> (once) writing to &lt;LogFolder&gt;/&lt;name&gt;.log,
        /// for LogManager.GetNamedLogger(repository, name).
        /// </summary>
        public static void ICLogFileSetup(string repository, string name)
        {
            if (log4net.LogManager.GetAllRepositories().Any(existing => existing.Name == repository))
            {
                return;
            }
            var layout = new PatternLayout("%date %-5level %message%newline");
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = Path.Combine(LogFolder, name + ".log"),
                AppendToFile = true,
                MaxSizeRollBackups = 2,
                MaximumFileSize = "5MB",
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(log4net.LogManager.CreateRepository(repository), appender);
        }
    }
}
