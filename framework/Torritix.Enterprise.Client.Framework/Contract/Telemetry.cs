using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Telemetry
{
    public interface ITelemetry : IContract
    {
        bool Send(Event @event);
        bool SendOneTimePingEvent();
        bool SendHeartbeatEvent();
    }

    public class Event
    {
    }
}
