/*
 * Describes one periodic collection request for a datatype item: its id, when it was received and
 * when it expires, and its interval and duration.
 */
using System;
using Torritix.Client.Framework.Common;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    public class PeriodicCollectionRequest
    {
        public string DatatypeId;
        public string ItemId;

        public string RequestId;
        public DateTimeOffset Received;
        public DateTimeOffset Expires;

        public TimeSpan Interval;
        public TimeSpan Duration;
    }
}
