/*
 * Builds and registers this program's log outputs: a debug output, a size-rolled service text log,
 * an XML performance feed, one XML file for each gains category and a cumulative gains XML file,
 * all passed to LogManager in one call. Configure first makes sure the Gains folder exists and
 * rethrows if it cannot be created, so a failure there leaves nothing registered. The debugMode
 * argument picks the line format of the service text log. All per-category gains files share one
 * XML formatter, while the cumulative file turns gain metric trees into nested XML through
 * recursion. After registration, a missing or empty performance feed gets a welcome entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Layout;
using Torritix.Obviria.Logger.Filter;
using Torritix.Enterprise.Client.Framework.Configuration;
using RalveZa.Environment.Extension;

namespace RalveZa.Environment
{
    public static class Log
    {
        /// <summary>
        /// Used to report folder creation and feed read failures and to write the welcome entry.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Log));

        /// <summary>
        /// Key searched in each nested property dictionary for an entry's own time, and dropped
        /// from the Data output so that time appears only once.
        /// </summary>
        private const string _TimestampName = "Timestamp";

        private const string _ReceivedTime = "ReceivedTime";
        private const string _GainsEntriesName = "GainsEntries";
        private const string _GainEntryName = "GainEntry";
        private const string _DataName = "Data";

        /// <summary>
        /// Each per-category gains file keeps 2 files of 1,048,576 bytes (1 MiB) each.
        /// </summary>
        private const int _GainsEntryFileCount = 2;
        private const int _GainsEntryFileSize = 1 * 1024 * 1024;

        /// <summary>
        /// The cumulative gains file keeps 2 files of 10,485,760 bytes (10 MiB) each.
        /// </summary>
        private const int _CumulativeGainsFileCount = 2;
        private const int _CumulativeGainsFileSize = 10 * 1024 * 1024;

        /// <summary>
        /// IsPerformanceFeedEmpty reads at most this many characters; it only checks whether any
        /// character comes back.
        /// </summary>
        private const int PerformanceFeedBufferLength = 64;

        /// <summary>
        /// Attributes placed on the root element of every XML log set up in Configure.
        /// </summary>
        private static object[] _Attributes = new object[]
        {
            new XAttribute("version", "1.0"),
            new XAttribute("appname",  "Torritix Optimizer"),
            new XAttribute("appversion", "1.0")
        };

        /// <summary>
        /// Full form: the timestamp in brackets, then level and logger name in braces, the message,
        /// and the whole exception text on the following lines when one is present.
        /// </summary>
        private static readonly Func<LoggingEvent, string> _ProvidedExceptionsPattern = @event =>
        {
            var timestamp = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", @event.Timestamp);
            var level = @event.Level;
            var loggerName = @event.LoggerName;
            var message = @event.Message;
            var exception = string.IsNullOrEmpty(@event.Exception) ? string.Empty : System.Environment.NewLine + @event.Exception;
            // The tripled brace in the format string yields one literal '{' followed by argument
            // 1, so the output reads "{Level @ Logger}".
            return string.Format("[{0}] {{{1} @ {2}}} {3}{4}", timestamp, level, loggerName, message, exception);
        };

        /// <summary>
        /// Short form: instead of the whole exception, only the text before its first newline is
        /// appended, on its own line.
        /// </summary>
        private static readonly Func<LoggingEvent, string> _ProvidedExceptionsDebugModeMsgPattern = @event =>
        {
            var timestamp = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", @event.Timestamp);
            var level = @event.Level;
            var loggerName = @event.LoggerName;
            var message = @event.Message;
            var exception = string.IsNullOrEmpty(@event.Exception) ? string.Empty : System.Environment.NewLine + @event.Exception;

            // A null exception makes the null-conditional yield null, and ?? turns that into -1,
            // the same value IndexOf returns when there is no newline.
            var firstLineOfException = @event.Exception?.IndexOf(System.Environment.NewLine) ?? -1;
            // When the value is -1, nothing is appended, so a null exception or a one-line
            // exception text adds no exception line here.
            var exceptionMessage = firstLineOfException == -1 ? string.Empty : System.Environment.NewLine + @event.Exception.Substring(0, firstLineOfException);

            return string.Format("[{0}] {{{1} @ {2}}} {3}{4}", timestamp, level, loggerName, message, exceptionMessage);
        };

        /// <summary>
        /// A debugMode of exactly 1 selects the short form; 0 and every other value select the full
        /// form.
        /// </summary>
        private static Func<LoggingEvent, string> getExceptionPattern(int debugMode)
        {
            if (debugMode == 1)
            {
                return _ProvidedExceptionsDebugModeMsgPattern;
            }
            else
            {
                return _ProvidedExceptionsPattern;
            }
        }

        public static void Configure()
        {
            // Calling without an argument uses mode 0, the full exception text.
            Configure(0);
        }

        public static void Configure(int debugMode)
        {
            // The two text logs sit directly under the path from ApplicationData.GetLocalPathName,
            // while the gains files go into a Gains subfolder of ApplicationData.LocalFolder.
            var appLog = ApplicationData.GetLocalPathName("Service.log");
            var performanceFeedLogs = ApplicationData.GetLocalPathName("PerformanceFeed.log");
            var gainsFileLogPath = Path.Combine(ApplicationData.LocalFolder, "Gains");
            var gainsEntryFileLog = Path.Combine(gainsFileLogPath, "PowerGains.xml");
            var appPerfGainsEntryFileLog = Path.Combine(gainsFileLogPath, "AppPerfGains.xml");
            var awoGainsEntryFileLog = Path.Combine(gainsFileLogPath, "AdaptiveWorkloadOptimizationGains.xml");
            var networkGainsEntryFileLog = Path.Combine(gainsFileLogPath, "NetworkGains.xml");
            var updGainsEntryFileLog = Path.Combine(gainsFileLogPath, "UPDGains.xml");
            var audioGainsEntryFileLog = Path.Combine(gainsFileLogPath, "AudioGains.xml");
            var collaborationGainsEntryFileLog = Path.Combine(gainsFileLogPath, "CollaborationGains.xml");

            // Builds one GainEntry element: ReceivedTime is the event timestamp, and Timestamp
            // comes from the first nested dictionary whose "Timestamp" value is a DateTime above
            // DateTime.MinValue, falling back to the event timestamp. For example, properties {P:
            // {Timestamp: T1, Watts: 5}} give ReceivedTime (event time), Timestamp T1 and Data
            // holding <Watts>5</Watts>.
            Func<LoggingEvent, XElement> formatGainsLogsFunc = loggingEvent =>
            {
                var timeStamp = loggingEvent.Timestamp;
                var timeStampElementList = new List<XElement>
                {
                    new XElement(_ReceivedTime, loggingEvent.Timestamp),
                };

                // The loop stops at the first match, so if several dictionaries carry a usable
                // Timestamp, the property enumeration order decides which one wins.
                foreach (var item in loggingEvent.Properties)
                {
                    if (loggingEvent.Properties[item.Key] is ILogPropertyDictionary propertyDictionary &&
                        propertyDictionary.TryGetValue(_TimestampName, out var currentTimeStamp) && currentTimeStamp is DateTime)
                    {
                        var currentTime = (DateTime)currentTimeStamp;
                        // A DateTime.MinValue (default) timestamp is treated as absent, so the
                        // search moves on to the next property.
                        if (currentTime > DateTime.MinValue)
                        {
                            timeStamp = currentTime;
                            break;
                        }
                    }
                }
                timeStampElementList.Add(new XElement(_TimestampName, timeStamp));

                // Every property becomes its own Data element. Each value must be an
                // ILogPropertyDictionary or null here, because the explicit cast throws for any
                // other type, and a null value yields an empty Data element.
                foreach (var item in loggingEvent.Properties)
                {
                    // Keys equal to "Timestamp" in any letter case are left out of Data.
                    timeStampElementList.Add(new XElement(
                        _DataName, ((ILogPropertyDictionary)loggingEvent.Properties[item.Key])?
                            .Where(eachItem => string.Compare(eachItem.Key, _TimestampName, StringComparison.InvariantCultureIgnoreCase) != 0)
                            .Select(eachItem => new XElement(eachItem.Key, eachItem.Value))));
                }

                return new XElement(_GainEntryName, timeStampElementList.ToArray());
            };
            var cumulativeGainsEntryFile = Path.Combine(gainsFileLogPath, "CumulativeGains.xml");


            // The folder is created before the appenders are built. If creation fails, the error
            // is logged and rethrown, so LogManager.Configure is never reached.
            if (!Directory.Exists(gainsFileLogPath))
            {
                try
                {
                    Directory.CreateDirectory(gainsFileLogPath);
                }
                catch (Exception ex)
                {
                    _Logger.Error("Failed to create Gains entry folder.", ex);
                    throw;
                }
            }

            // Passed with the appender array to LogManager.Configure.
            var assembly = Assembly.GetEntryAssembly();

            // Each gains appender's range filter uses the same GainsLogLevel value for its minimum
            // and its maximum, which ties each file to a single gains level. The service log is
            // filtered from Info to Fatal and uses the pattern chosen by debugMode.
            LogAppender[] appenders =
            {
                new DebugAppender
                {
                    // The debug output is filtered with a LevelMatchFilter set to LogLevel.Debug.
                    Layout = new SimpleLayout(),
                    FilterList =
                    {
                        new LevelMatchFilter { LogLevelToMatch = LogLevel.Debug }
                    }
                },
                new RollingFileAppender
                {
                    File = appLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = 2,
                    MaxFileSize = 12 * 1024 * 1024,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Layout = new PatternLayout(getExceptionPattern(debugMode)) { IgnoresException = false },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = LogLevel.Info, LogLevelMax = LogLevel.Fatal }
                    }
                },
                new RollingFileAppender
                {
                    File = performanceFeedLogs,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = 2,
                    MaxFileSize = 5 * 1024 * 1024,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(loggingEvent => new XElement("LogEntry",
                        new XElement("level", loggingEvent.Level),
                        new XElement("status", loggingEvent.Properties["Status"] ?? string.Empty),
                        new XElement("timestamp", loggingEvent.Timestamp),
                        new XElement("category", loggingEvent.Properties["Category"] ?? string.Empty),
                        new XElement("categoryId", loggingEvent.Properties["CategoryId"] ?? string.Empty),
                        new XElement("message", loggingEvent.Message ?? string.Empty),
                        new XElement("messageId", loggingEvent.Properties["MessageId"] ?? string.Empty),
                        new XElement("trace", string.Empty),
                        new XElement("data", ((ILogPropertyDictionary)loggingEvent.Properties[_DataName])?
                            .Select(item => new XElement(item.Key, item.Value)))))
                        {
                            // Each feed entry fills level, status, timestamp, category,
                            // categoryId, message and messageId, using an empty string where a
                            // property is missing. Its data element takes the children of the
                            // "Data" property dictionary, or stays empty when that property is
                            // null.
                            Root = new XElement("LogEntries", _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = PerformanceFeedLogLevel.Diagnostic, LogLevelMax = PerformanceFeedLogLevel.Normal }
                    }
                },
                new RollingFileAppender
                {
                    File = gainsEntryFileLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _GainsEntryFileCount,
                    MaxFileSize = _GainsEntryFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(formatGainsLogsFunc)
                        {
                            Root = new XElement(_GainsEntriesName, _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.PowerGains, LogLevelMax = GainsLogLevel.PowerGains }
                    }
                },
                new RollingFileAppender
                {
                    File = appPerfGainsEntryFileLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _GainsEntryFileCount,
                    MaxFileSize = _GainsEntryFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(formatGainsLogsFunc)
                        {
                            Root = new XElement(_GainsEntriesName, _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.AppPerfGains, LogLevelMax = GainsLogLevel.AppPerfGains }
                    }
                },
                new RollingFileAppender
                {
                    File = networkGainsEntryFileLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _GainsEntryFileCount,
                    MaxFileSize = _GainsEntryFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(formatGainsLogsFunc)
                        {
                            Root = new XElement(_GainsEntriesName, _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.NetworkGains, LogLevelMax = GainsLogLevel.NetworkGains }
                    }
                },
                new RollingFileAppender
                {
                    File = updGainsEntryFileLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _GainsEntryFileCount,
                    MaxFileSize = _GainsEntryFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(formatGainsLogsFunc)
                        {
                            Root = new XElement(_GainsEntriesName, _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.UPDGains, LogLevelMax = GainsLogLevel.UPDGains }
                    }
                },
                new RollingFileAppender
                {
                    File = audioGainsEntryFileLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _GainsEntryFileCount,
                    MaxFileSize = _GainsEntryFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(formatGainsLogsFunc)
                        {
                            Root = new XElement(_GainsEntriesName, _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.AudioGains, LogLevelMax = GainsLogLevel.AudioGains }
                    }
                },
                new RollingFileAppender
                {
                    File = collaborationGainsEntryFileLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _GainsEntryFileCount,
                    MaxFileSize = _GainsEntryFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(formatGainsLogsFunc)
                        {
                            Root = new XElement(_GainsEntriesName, _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.CollaborationGains, LogLevelMax = GainsLogLevel.CollaborationGains }
                    }
                },
                new RollingFileAppender
                {
                    File = awoGainsEntryFileLog,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _GainsEntryFileCount,
                    MaxFileSize = _GainsEntryFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(formatGainsLogsFunc)
                        {
                            Root = new XElement(_GainsEntriesName, _Attributes)
                        },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.AdaptiveWorkloadOptimizationGains, LogLevelMax = GainsLogLevel.AdaptiveWorkloadOptimizationGains }
                    }
                },
                new RollingFileAppender
                {
                    File = cumulativeGainsEntryFile,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileCount = _CumulativeGainsFileCount,
                    MaxFileSize = _CumulativeGainsFileSize,
                    LockingModel = new FileAppender.InterProcessLock(),
                    Encoding = Encoding.Unicode,
                    Layout = new XmlLayout(loggingEvent =>
                        {
                            // Builds one CumulativeGainsEntry element holding CreationTime (the
                            // event timestamp) and a Data element. Data contains GainsType, plus
                            // the converted metric tree when a GainsMetric property is present.
                            var payload = new List<XElement>
                            {
                                new XElement("GainsType", loggingEvent.Properties["GainsType"])
                            };
                            if (loggingEvent.Properties.ContainsKey("GainsMetric"))
                            {
                                // The value must be a GainsMetricLeaf or a GainsMetricComposite.
                                // Anything else, including null, leaves GetMetricsXmlElement with
                                // a null composite and ends in a NullReferenceException.
                                var gainsMetric = loggingEvent.Properties["GainsMetric"] as IGainsMetric;
                                payload.Add(GetMetricsXmlElement(gainsMetric));
                            }
                            var data = new XElement(_DataName, payload);          
                            var gainsEntryElementList = new List<XElement>
                            {
                                new XElement("CreationTime", loggingEvent.Timestamp),
                                data
                            };

                            return new XElement("CumulativeGainsEntry", gainsEntryElementList.ToArray());

                        })
                    {
                        Root = new XElement("CumulativeGainsEntries", _Attributes)
                    },
                    FilterList =
                    {
                        new LevelRangeFilter { LogLevelMin = GainsLogLevel.CumulativeGains, LogLevelMax = GainsLogLevel.CumulativeGains }
                    }
                }
            };

            // The welcome check runs only after all appenders are registered, so the welcome entry
            // goes through the newly configured performance feed appender.
            LogManager.Configure(assembly, appenders);
            // Only a missing or empty feed file gets the welcome entry, so a feed that already
            // holds text does not get it again on later Configure calls.
            if (IsPerformanceFeedEmpty())
            {
                _Logger.ActivityNormal(PerformanceFeedStatus.Info, "PerfFeed_Welcome_Title", "WELCOME TO TORRITIX OPTIMIZER", "PerfFeed_Welcome_Description",
                    "This is where we will inform you about what Torritix Optimizer is doing to elevate your PC experience", new LogPropertyDictionary());
            }

        }

        /// <summary>
        /// Returns true when the feed file does not exist or yields no characters on its first
        /// read. It returns false when at least one character is read, or when the read throws.
        /// </summary>
        private static bool IsPerformanceFeedEmpty()
        {
            var performanceFeedLogFilePath = ApplicationData.GetLocalPathName("PerformanceFeed.log");
                
            if (!File.Exists(performanceFeedLogFilePath))
            {
                return true;
            }

            // FileShare.ReadWrite lets the file open while another handle, such as the feed
            // appender's, has it open for writing. Errors from opening the file are not caught
            // here and pass out to Configure.
            using (var fileStream = new FileStream(performanceFeedLogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var performanceFeedLogReader = new StreamReader(fileStream))
                {
                    var dataInFile = new char[PerformanceFeedBufferLength];
                    Array.Clear(dataInFile, 0, dataInFile.Length);
                    try
                    {
                        // StreamReader consumes a byte order mark, so a file holding only a BOM
                        // returns 0 characters and counts as empty.
                        if (performanceFeedLogReader.Read(dataInFile, 0, dataInFile.Length) == 0)
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        // A read failure is logged and reported as not empty, which skips the
                        // welcome entry.
                        _Logger.Error($"Failed to fetch performance feeds.");
                        return false;
                    }
                }
            }

            // Reached only after the first read returned at least one character.
            return false;
        }

        /// <summary>
        /// Converts a metric tree to XML by recursion: a leaf becomes an element named by its Key
        /// with its Value as content, and a composite becomes an element named by its Key with its
        /// converted children inside. For example, a composite "Power" with leaves Cpu=3 and Gpu=1
        /// yields &lt;Power&gt;&lt;Cpu&gt;3&lt;/Cpu&gt;&lt;Gpu&gt;1&lt;/Gpu&gt;&lt;/Power&gt;.
        /// Every Key must be a valid XML name, because XElement rejects invalid names.
        /// </summary>
        private static XElement GetMetricsXmlElement(IGainsMetric gainsMetric)
        {
            if(gainsMetric is GainsMetricLeaf gainsLeafMetric)
            {
                return new XElement(gainsLeafMetric.Key, gainsLeafMetric.Value);
            }

            var gainsCompositeMetric = gainsMetric as GainsMetricComposite;
            var payload = new List<XElement>();

            // Children are converted in their enumeration order, and a composite with no children
            // produces an empty element.
            foreach (var child in gainsCompositeMetric.Children)
            {
                payload.Add(GetMetricsXmlElement(child));
            }

            return new XElement(gainsCompositeMetric.Key, payload);
        }
    }
}
