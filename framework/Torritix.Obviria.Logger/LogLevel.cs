using log4net.Core;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// A log level: a value (higher is more severe) and a name. Custom levels are made with the public constructor.
    /// </summary>
    public class LogLevel
    {
        public static readonly LogLevel Debug = new LogLevel(Level.Debug);
        public static readonly LogLevel Info = new LogLevel(Level.Info);
        public static readonly LogLevel Warn = new LogLevel(Level.Warn);
        public static readonly LogLevel Error = new LogLevel(Level.Error);
        public static readonly LogLevel Fatal = new LogLevel(Level.Fatal);

        internal Level BaseLevel { get; }

        public int Value => BaseLevel.Value;

        public string Name => BaseLevel.Name;

        public LogLevel(int value, string name)
            : this(new Level(value, name))
        {
        }

        internal LogLevel(Level level)
        {
            BaseLevel = level;
        }

        public override string ToString() => BaseLevel.DisplayName;
    }
}
