using System;
using System.Collections.Generic;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.EventLog.Utilities;

/// <summary>Wi-Fi connections: WLAN-AutoConfig event 8001 (connected to a network).</summary>
public sealed class WiFiConnectHandler : EventLogHandler<WiFiConnectEvent>
{
    public WiFiConnectHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "Microsoft-Windows-WLAN-AutoConfig/Operational";

    protected override string EventFilter => "EventID=8001";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<WiFiConnectEvent, DateTimeOffset>> result)
        => Add(result, e, new WiFiConnectEvent
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            Ssid = NullIfEmpty(e.Get("SSID")),
            EventTimeBiasInMin = Bias(e)
        });
}

/// <summary>Wireless security: WLAN-AutoConfig event 11005 (wireless security succeeded).</summary>
public sealed class WirelessSecurityHandler : EventLogHandler<WirelessSecurityEvent>
{
    public WirelessSecurityHandler(IDtpLog log, DateTime collectedFromTime) : base(log, collectedFromTime) { }

    public override string LogName => "Microsoft-Windows-WLAN-AutoConfig/Operational";

    protected override string EventFilter => "EventID=11005";

    public override void Handle(EventLogEntry e, IDictionary<ItemId, Tuple<WirelessSecurityEvent, DateTimeOffset>> result)
        => Add(result, e, new WirelessSecurityEvent
        {
            EventTime = Time(e),
            Severity = Severity(e),
            OriginalRecordId = e.RecordId,
            Ssid = NullIfEmpty(e.Get("SSID")),
            Bssid = NullIfEmpty(e.Get("BSSID") ?? e.Get("PeerMac")),
            EventTimeBiasInMin = Bias(e)
        });
}
