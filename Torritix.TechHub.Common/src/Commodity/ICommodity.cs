using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Commodity;

/// <summary>
/// The base of every commodity interface (audio, power ...) clients reach through the commodity SDK.
/// </summary>
public interface ICommodity
{
}

/// <summary>
/// Gives a commodity interface its identity.
/// </summary>
[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
public class CommodityInterfaceAttribute : Attribute
{
    public CommodityInterfaceAttribute(string interfaceId) => InterfaceId = new CommodityInterfaceId(interfaceId);

    public CommodityInterfaceId InterfaceId { get; }
}
