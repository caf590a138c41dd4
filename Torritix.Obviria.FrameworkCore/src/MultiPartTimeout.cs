using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Represents timeout that lasts over specified time for multiple operation.
    /// </summary>
    public class MultiPartTimeout
    {
        /// <summary>
        /// Gets or sets details describing the timeout.
        /// </summary>
        /// <value>
        /// Current timeout.
        /// </value>
        private TimeSpan _Timeout;

        /// <summary>
        /// Gets or sets timestamp value presenting the last timestamp.
        /// </summary>
        /// <value>
        /// Timestamp from the last timestamp.
        /// </value>
        private DateTime _LastTimestamp;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiPartTimeout"/> class.
        /// </summary>
        /// <param name="timeoutMilliseconds">Timeout value expressed as milliseconds.</param>
        public MultiPartTimeout(int timeoutMilliseconds) : this(TimeSpan.FromMilliseconds(timeoutMilliseconds))
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiPartTimeout"/> class.
        /// </summary>
        /// <param name="timeout">Timeout value.</param>
        public MultiPartTimeout(TimeSpan timeout)
        {
            _Timeout = timeout;
        }

        /// <summary>
        /// Gets next valid timeout value.
        /// </summary>
        /// <returns>Next valid timeout value</returns>
        public TimeSpan Next()
        {
            // TimeSpan.MaxValue means no limit; it is returned as is and never reduced.
            if (_Timeout != TimeSpan.MaxValue)
            {
                var timeStamp = DateTime.UtcNow;
                // The first call returns the full timeout, and each later call subtracts the time
                // since the previous call. With 1000 ms, calls at 0 ms and 300 ms return 1000 ms
                // and 700 ms.
                var nowTimestamp = (_LastTimestamp > DateTime.MinValue) ? timeStamp - _LastTimestamp : TimeSpan.Zero;
                _LastTimestamp = timeStamp;

                _Timeout -= nowTimestamp;
                // The stored remainder can go negative, but callers always get zero or more.
                return _Timeout <= TimeSpan.Zero ? TimeSpan.Zero : _Timeout;
            }
            return TimeSpan.MaxValue;
        }
    }
}
