using System;

namespace RalveZa.Plugin.DtpAdapter
{
    /// <summary>
    /// Internal class that define the structure of holding  periodic subscription information
    /// </summary>
    internal class AppPeriodicRequestInfo
    {
        public readonly Guid AppId;
        public readonly Type DataType;
        /// <summary>
        /// Mutable, unlike AppId and DataType, so the end time can be extended in place.
        /// </summary>
        public DateTimeOffset ToTime;
        /// <summary>
        /// Seconds between periodic deliveries; zero is not rejected here.
        /// </summary>
        public uint IntervalInSecs;

        public AppPeriodicRequestInfo(Guid id, Type type, DateTimeOffset to, uint seconds)
        {
            AppId = id;
            DataType = type;
            ToTime = to;
            IntervalInSecs = seconds;
        }
    }
}
