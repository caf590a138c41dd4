using Google.Protobuf;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.Utilities.Extensions;

public static class DatatypeItemExtensions
{
    /// <summary>Parses the item's serialized blob as the given protobuf message type; null when there is no blob.</summary>
    public static IMessage? Deserialize(this IDatatypeItem item, Type messageType)
    {
        if (item.SerializedBlob is null || Activator.CreateInstance(messageType) is not IMessage message)
        {
            return null;
        }

        message.MergeFrom(item.SerializedBlob);
        return message;
    }
}
