namespace Torritix.TechHub.Commodity;

/// <summary>What a commodity proxy (051) answers about its item: whether the service supports a property or event.</summary>
public interface ICommodityMemberSupport
{
    Task<bool> IsPropertySupportedAsync(string name);

    Task<bool> IsEventSupportedAsync(string @event);
}
