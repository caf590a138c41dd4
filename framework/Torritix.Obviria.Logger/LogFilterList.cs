using System.Collections;
using System.Collections.Generic;
using log4net.Appender;
using Torritix.Obviria.Logger.Filter;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// The filters of one appender: an event passes when a filter accepts it; events no filter accepts are dropped.
    /// </summary>
    public sealed class LogFilterList : IEnumerable<LogFilter>
    {
        private readonly AppenderSkeleton _Appender;
        private readonly List<LogFilter> _Filters = new List<LogFilter>();

        internal LogFilterList(AppenderSkeleton appender)
        {
            _Appender = appender;
        }

        public void Add(LogFilter filter)
        {
            _Filters.Add(filter);
            _Appender.ClearFilters();
            foreach (var item in _Filters)
            {
                _Appender.AddFilter(item.BaseFilter);
            }
            _Appender.AddFilter(new log4net.Filter.DenyAllFilter());
        }

        public IEnumerator<LogFilter> GetEnumerator() => _Filters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
