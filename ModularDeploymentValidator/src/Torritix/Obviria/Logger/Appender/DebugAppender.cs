/*
 * Adapts log4net's DebugAppender to the LogAppender base and returns it as BaseAppender. The
 * public constructor makes a new one; the internal one wraps an existing instance from
 * LogAppender.Create.
 */
namespace Torritix.Obviria.Logger.Appender
{
    public sealed class DebugAppender : LogAppender
    {
        private readonly log4net.Appender.DebugAppender _Appender;

        internal override log4net.Appender.AppenderSkeleton BaseAppender
        {
            get
            {
                return _Appender;
            }
        }

        public DebugAppender()
            : this(new log4net.Appender.DebugAppender())
        {
        }

        internal DebugAppender(log4net.Appender.DebugAppender appender)
        {
            _Appender = appender;
        }
    }
}
