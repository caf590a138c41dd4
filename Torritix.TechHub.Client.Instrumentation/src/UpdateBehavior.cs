namespace Torritix.TechHub.Client;

/// <summary>
/// Instrumentation client settings update behavior.
/// </summary>
public enum UpdateBehavior
{
    /// <summary>
    /// Use this if you wish the client SDK to automatically update the <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ItemId"/> for you.
    /// </summary>
    UpdateItemId,

    /// <summary>
    /// Use this if you have updated the <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ItemId"/> for the event as you wish.
    /// </summary>
    UpdateNone
}
