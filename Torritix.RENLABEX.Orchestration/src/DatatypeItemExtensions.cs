using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.RENLABEX.Orchestration;

internal static class DatatypeItemExtensions
{
    /// <summary>An item that carries no serialized datatype.</summary>
    public static bool IsEmpty(this IDatatypeItem item) => item.SerializedBlob is null || item.SerializedBlob.Length == 0;
}
