namespace Torritix.TechHub.Common.PluginInterfaces.Commodity;

/// <summary>Declares the operation a client is requesting for the item.</summary>
public enum CommodityOperation
{
    /// <summary>Requesting to get the a property on the item.</summary>
    GetProperty = 1,

    /// <summary>Requesting to set a property on the item.</summary>
    SetProperty,

    /// <summary>Requesting to add an event to the item.</summary>
    AddEvent,

    /// <summary>Requesting to remove an event from an item.</summary>
    RemoveEvent
}
