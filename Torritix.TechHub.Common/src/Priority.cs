namespace Torritix.TechHub.Common;

/// <summary>Priority levels.</summary>
public enum Priority
{
    /// <summary>Normal priority.</summary>
    Normal = 10,

    /// <summary>High priority.</summary>
    High = 20,

    /// <summary>Realtime priority.</summary>
    Realtime = 30,

    /// <summary>
    /// Retry priority. At 5 it ranks below Normal.
    /// </summary>
    PriorityRetry = 5,

    /// <summary>
    /// These aliases share values, so ToString may return either name.
    /// </summary>
    PriorityNormal = Normal,

    PriorityHigh = High,

    PriorityRealtime = Realtime,

    /// <summary>Normal priority, as 038's orchestrator names it.</summary>
    Standard = Normal
}
