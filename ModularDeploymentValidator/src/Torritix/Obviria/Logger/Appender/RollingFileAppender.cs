using System;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger.Log4NetLib.Appender;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    ///     Defines methods and properties to wrap <see cref="Log4NetLib.Appender.RollingFileAppender" />.
    /// </summary>
    public sealed class RollingFileAppender : FileAppender
    {
        #region Private and Protected Members

        /// <summary>
        ///     Instance of <see cref="Log4NetLib.Appender.RollingFileAppender" />.
        /// </summary>
        private readonly Torritix.Obviria.Logger.Log4NetLib.Appender.RollingFileAppender _Appender;

        #endregion

        #region File Properties

        /// <summary>
        ///     Gets or sets rolling style.
        /// </summary>
        /// <value>Rolling style.</value>
        public RollingMode RollingStyle
        {
            get
            {
                switch (_Appender.RollingStyle)
                {
                    // The wrapper exposes only Size and Date, so any other rolling style on the
                    // wrapped log4net appender throws here instead of being mapped.
                    case Log4NetLib.Appender.RollingFileAppender.RollingMode.Size:
                        return RollingMode.Size;
                    case Log4NetLib.Appender.RollingFileAppender.RollingMode.Date:
                        return RollingMode.Date;
                    default:
                        throw new ArgumentOutOfRangeException("RollingStyle");
                }
            }
            set
            {
                // Only Size and Date can be set; any other value throws and leaves the current
                // style unchanged.
                switch (value)
                {
                    case RollingMode.Size:
                        _Appender.RollingStyle = Log4NetLib.Appender.RollingFileAppender.RollingMode.Size;
                        break;
                    case RollingMode.Date:
                        _Appender.RollingStyle = Log4NetLib.Appender.RollingFileAppender.RollingMode.Date;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value");
                }
            }
        }

        /// <summary>
        ///     Gets or sets maximum file count.
        /// </summary>
        /// <value>
        ///     Maximum file to store log information. The log files are named with suffixes numbered from 0 to this
        ///     property value.
        /// </value>
        public int MaxFileCount
        {
            get
            {
                return _Appender.MaxSizeRollBackups;
            }
            // Passed straight to MaxSizeRollBackups, so whatever that property accepts (including
            // zero or negative values) is accepted unchanged.
            set
            {
                _Appender.MaxSizeRollBackups = value;
            }
        }

        /// <summary>
        ///     Gets or sets maximum file size.
        /// </summary>
        /// <value>Maximum size in bytes of a log file.</value>
        public SizeUnit MaxFileSize
        {
            get
            {
                return (SizeUnit)_Appender.MaxFileSize;
            }
            // The size is cast to a long byte count, so the numeric value of SizeUnit must equal
            // the number of bytes it stands for.
            set
            {
                _Appender.MaxFileSize = (long)value;
            }
        }

        #endregion

        /// <summary>
        ///     Instantiates an instance of <see cref="RollingFileAppender" />.
        /// </summary>
        public RollingFileAppender()
            : this(new Log4NetLib.Appender.RollingFileAppender() { RollingStyle = Log4NetLib.Appender.RollingFileAppender.RollingMode.Size, PreserveLogFileNameExtension = true })
        { }

        /// <summary>
        ///     Instantiates an instance of <see cref="RollingFileAppender" /> with the specified <see cref="Log4NetLib.Appender.RollingFileAppender" />.
        /// </summary>
        /// <param name="appender">Instance of <see cref="Log4NetLib.Appender.RollingFileAppender" />.</param>
        internal RollingFileAppender(Log4NetLib.Appender.RollingFileAppender appender)
            : base(appender)
        {
            // The same instance is also passed to the base class, so changes made through either
            // wrapper reach one underlying appender.
            _Appender = appender;
        }

        /// <summary>
        /// Defines file rolling mode.
        /// </summary>
        public enum RollingMode
        {
            Size = 0,
            Date = 1
        }
    }
}
