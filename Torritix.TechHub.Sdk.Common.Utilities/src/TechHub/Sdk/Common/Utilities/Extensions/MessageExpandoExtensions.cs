using System.Dynamic;
using Google.Protobuf;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

/// <summary>A protobuf message as an expando object of its fields (name to value), for logging as JSON.</summary>
public static class MessageExpandoExtensions
{
    public static ExpandoObject ToExpandoObject(this IMessage message)
    {
        var expando = new ExpandoObject();
        IDictionary<string, object> fields = expando;
        foreach (var field in message.Descriptor.Fields.InFieldNumberOrder())
        {
            fields[field.Name] = field.Accessor.GetValue(message);
        }

        return expando;
    }
}
