namespace Torritix.Obviria.Logger.Filter
{
    public abstract class LogFilter
    {
        internal abstract log4net.Filter.IFilter BaseFilter { get; }
    }

    /// <summary>
    /// Accepts the events of one level.
    /// </summary>
    public sealed class LevelMatchFilter : LogFilter
    {
        private readonly log4net.Filter.LevelMatchFilter _Filter = new log4net.Filter.LevelMatchFilter { AcceptOnMatch = true };

        internal override log4net.Filter.IFilter BaseFilter => _Filter;

        public LogLevel LogLevelToMatch
        {
            get => _Filter.LevelToMatch == null ? null : new LogLevel(_Filter.LevelToMatch);
            set => _Filter.LevelToMatch = value.BaseLevel;
        }
    }

    /// <summary>
    /// Accepts the events from <see cref="LogLevelMin"/> to <see cref="LogLevelMax"/>, both included.
    /// </summary>
    public sealed class LevelRangeFilter : LogFilter
    {
        private readonly log4net.Filter.LevelRangeFilter _Filter = new log4net.Filter.LevelRangeFilter { AcceptOnMatch = true };

        internal override log4net.Filter.IFilter BaseFilter => _Filter;

        public LogLevel LogLevelMin
        {
            get => _Filter.LevelMin == null ? null : new LogLevel(_Filter.LevelMin);
            set => _Filter.LevelMin = value.BaseLevel;
        }

        public LogLevel LogLevelMax
        {
            get => _Filter.LevelMax == null ? null : new LogLevel(_Filter.LevelMax);
            set => _Filter.LevelMax = value.BaseLevel;
        }
    }
}
