namespace Torritix.TechHub.Common;

/// <summary>Action to take for SMI requests.</summary>
public enum SmiAction
{
    /// <summary>No action.</summary>
    None = 0,

    /// <summary>Throttle the requests.</summary>
    Throttle = 1,

    /// <summary>Block the requests.</summary>
    Block = 2
}
