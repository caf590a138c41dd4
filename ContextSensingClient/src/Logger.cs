/*
 * Wraps a log4net logger and adds helpers that act on the shared root hierarchy: finding and
 * redirecting the first rolling file appender, and changing the root level at runtime. Each
 * message is written as a one-line JSON object with Message and, when given, Value. Logger
 * instances differ only in their name; the file and level methods change repository-wide state.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace ContextSensingClient
{
    public class Logger
    {
        private ILog logger;

        public string CurrentLoggingLevel { get; private set; }

        public Logger()
        {
            // Frame 1 is the method that called this constructor, so the logger is named after
            // that method's declaring type. For a static field initializer, that type is the class
            // holding the field.
            StackFrame sf = new StackFrame(1);
            logger = LogManager.GetLogger(sf.GetMethod().DeclaringType.Name);
            // Captured once at construction; later ConfigLoggingLevel calls do not update this
            // string.
            CurrentLoggingLevel = ((log4net.Repository.Hierarchy.Logger)logger.Logger).Hierarchy.Root.Level.ToString();
        }

        public Logger(string name)
        {
            logger = LogManager.GetLogger(name);
            CurrentLoggingLevel = ((log4net.Repository.Hierarchy.Logger)logger.Logger).Hierarchy.Root.Level.ToString();
        }

        /// <summary>
        /// Only the first RollingFileAppender on the root counts; returns an empty string if the
        /// root has none.
        /// </summary>
        public string GetLogFileLocation()
        {
            foreach (IAppender appender in ((Hierarchy)LogManager.GetRepository()).Root.Appenders)
            {
                if (appender is RollingFileAppender)
                {
                    return ((RollingFileAppender)appender).File;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// method to configure the logfile path
        /// </summary>
        public void ConfigureLogFile(string logFile)
        {
            foreach (IAppender appender in ((Hierarchy)LogManager.GetRepository()).Root.Appenders)
            {
                if (appender is RollingFileAppender)
                {
                    RollingFileAppender fileAppender = (RollingFileAppender)appender;
                    string service = "IntelContextService";
                    string path = @"C:\Temp\logs";
                    try
                    {
                        using (ManagementObject wmiService = new ManagementObject("Win32_Service.Name='" + service + "'"))
                        {
                            wmiService.Get();
                            string pathName = wmiService["PathName"].ToString().Replace("\"", "");
                            if (pathName != null)
                            {
                                path = Path.Combine(Path.GetDirectoryName(pathName), "logs");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Directory.CreateDirectory(path);
                    }
                    fileAppender.File = Path.Combine(path, logFile);
                    fileAppender.ActivateOptions();
                    break;
                }
            }
        }

        /// <summary>
        /// sets the app log file
        /// </summary>
        public void SetAppLog(string logFile)
        {
            foreach (IAppender appender in ((Hierarchy)LogManager.GetRepository()).Root.Appenders)
            {
                if (appender is RollingFileAppender)
                {
                    RollingFileAppender fileAppender = (RollingFileAppender)appender;
                    fileAppender.File = logFile;
                    fileAppender.ActivateOptions();
                    break;
                }
            }
        }

        /// <summary>
        /// Change the log4net logging level during runtime
        /// </summary>
        public void ConfigLoggingLevel(string level = null)
        {
            ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info; //default logging level

            if (level != null)
            {
                //change logging level
                if (String.Compare(level, "debug", true) == 0)
                {
                    ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Debug;
                }
                else if (String.Compare(level, "production", true) == 0 || String.Compare(level, "info", true) == 0)
                {
                    ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info;
                }
                else if (String.Compare(level, "error", true) == 0)
                {
                    ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Error;
                }
            }

            //notify subscribers
            ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
        }

        #region Serialize JSON
        /// <summary>
        /// NullValueHandling.Ignore drops a null Value. Serialize("started") writes
        /// {"Message":"started"}, while Serialize("n", 3) writes {"Message":"n","Value":3}.
        /// </summary>
        private string Serialize(string message, object value = null)
        {
            return JsonConvert.SerializeObject(new
            {
                Message = message,
                Value = value
            },
            Newtonsoft.Json.Formatting.None,
            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
        #endregion

        #region Wrapper methods for resp. log levels.
        /// <summary>
        /// Each wrapper serializes before calling log4net, so the JSON is built even when that
        /// level is disabled.
        /// </summary>
        public void Info(string message, object value = null)
        {
            logger.Info(Serialize(message,value));
        }

        public void Debug(string message, object value = null)
        {
            logger.Debug(Serialize(message, value));
        }

        public void Error(string message, object value = null)
        {
            logger.Error(Serialize(message, value));
        }
        #endregion
    }
}
