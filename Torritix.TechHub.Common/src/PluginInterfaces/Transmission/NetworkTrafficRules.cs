namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>Different types of rules for network traffic.</summary>
[Flags]
public enum NetworkTrafficRules
{
    /// <summary>No rules for network traffic.</summary>
    None = 0x00, // 00000000

    /// <summary>Allow network traffic all the time.</summary>
    All = 0x02, // 00000010

    /// <summary>Send only heartbeat data.</summary>
    Heartbeat = 0x04, // 00000100

    /// <summary>Send one time ping data.</summary>
    OnetimePing = 0x08, //00001000

    /// <summary>Send heartbeat data.</summary>
    HeartBeat = Heartbeat,

    /// <summary>Send telemetry data.</summary>
    Telemetry = 0x10, // 00010000

    /// <summary>The traffic allowed without telemetry consent: heartbeat and one time ping.</summary>
    Critical = Heartbeat | OnetimePing,

    /// <summary>The traffic allowed with telemetry consent: the critical traffic and telemetry.</summary>
    NonCritical = Critical | Telemetry
}
