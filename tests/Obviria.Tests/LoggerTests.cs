using System;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Logger.Appender;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;
using Xunit;

namespace Obviria.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void RollingFileLogKeepsLevelRangeAndRolls()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var file = Path.Combine(folder, "Test.log");
            LogManager.Configure(typeof(LoggerTests).Assembly, new RollingFileAppender
            {
                File = file,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxFileCount = 1,
                MaxFileSize = 100,
                LockingModel = new FileAppender.InterProcessLock(),
                Layout = new PatternLayout(e => $"{e.Level}|{e.LoggerName}|{e.Message}") { IgnoresException = false },
                FilterList = { new LevelRangeFilter { LogLevelMin = LogLevel.Info, LogLevelMax = LogLevel.Error } }
            });
            var log = LogManager.GetLogger(typeof(LoggerTests));

            log.Debug("hidden");
            log.Info("first");
            log.Fatal("hidden");
            log.Error("second", new InvalidOperationException());
            Assert.Equal(new[] { "INFO|Obviria.Tests.LoggerTests|first", "ERROR|Obviria.Tests.LoggerTests|second" }, ReadLines(file));

            log.Warn(new string('x', 100));
            log.Info("third");
            Assert.Equal(new[] { "INFO|Obviria.Tests.LoggerTests|third" }, ReadLines(file));
            Assert.Equal(3, ReadLines(Path.Combine(folder, "Test.1.log")).Length);
        }

        private static string[] ReadLines(string path)
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
