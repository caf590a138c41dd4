using System;
using System.Linq;
using System.Reflection;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Torritix.Obviria.Logger.Appender;

namespace Torritix.Obviria.Logger
{
    public static class LogManager
    {
        public static ILog GetLogger(Type type) => new Log(log4net.LogManager.GetLogger(type.Assembly, type).Logger);

        /// <summary>
        /// A logger of a repository created under its own name (a log kept apart from the program's log).
        /// </summary>
        public static ILog GetNamedLogger(string repository, string name) => new Log(log4net.LogManager.GetLogger(repository, name).Logger);

        /// <summary>
        /// Runs <paramref name="log"/> on the custom logger when one is given, else on <paramref name="logger"/>.
        /// </summary>
        public static void CustomLog(ILog customLogger, ILog logger, Action<ILog> log) => log(customLogger ?? logger);

        /// <summary>
        /// Activates the appenders and attaches them to the root logger of the assembly's repository.
        /// </summary>
        public static void Configure(Assembly assembly, params LogAppender[] appenders)
        {
            var repository = (Hierarchy)log4net.LogManager.GetRepository(assembly);
            foreach (var appender in appenders)
            {
                appender.OnLoad();
            }
            log4net.Config.BasicConfigurator.Configure(repository, appenders.Select(appender => (IAppender)appender.BaseAppender).ToArray());
            // Levels are chosen by each appender's filters, custom levels included.
            repository.Root.Level = log4net.Core.Level.All;
        }
    }
}
