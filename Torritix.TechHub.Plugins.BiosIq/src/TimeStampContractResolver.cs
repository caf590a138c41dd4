using System.Globalization;
using System.Reflection;
using Google.Protobuf.WellKnownTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Torritix.TechHub.Plugins;

/// <summary>Reads date/time text that may be ISO 8601 or culture formatted.</summary>
public static class FlexibleDateTimeParser
{
    public static bool TryParse(string? text, out DateTime value)
        => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value)
           || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out value);
}

/// <summary>Lets Json.NET fill protobuf Timestamp properties from date/time text; text it can't read leaves them unset.</summary>
public class TimeStampContractResolver : DefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        if (property.PropertyType == typeof(Timestamp))
        {
            property.Converter = new TimestampConverter();
        }
        return property;
    }

    private sealed class TimestampConverter : JsonConverter<Timestamp>
    {
        public override Timestamp? ReadJson(JsonReader reader, System.Type objectType, Timestamp? existingValue, bool hasExistingValue, JsonSerializer serializer)
            => reader.Value switch
            {
                DateTime dt => Timestamp.FromDateTime(dt.ToUniversalTime()),
                DateTimeOffset dto => Timestamp.FromDateTimeOffset(dto),
                string s when FlexibleDateTimeParser.TryParse(s, out var parsed) => Timestamp.FromDateTime(parsed.ToUniversalTime()),
                _ => null
            };

        public override void WriteJson(JsonWriter writer, Timestamp? value, JsonSerializer serializer)
            => writer.WriteValue(value?.ToDateTime());
    }
}
