/*
 * Converts toast contract objects to and from XML with DataContractSerializer and registers four
 * adaptive toast types as known types, so polymorphic children can be read and written.
 * Deserialize writes the string into a memory stream as UTF-8 and reads it through an XML
 * dictionary reader. It resolves type names with VisualChildrenDataContractResolver. Serialize
 * writes indented XML into a string. The resolver maps a name to a known type only when the name
 * equals that type's full name followed by the contract assembly name; otherwise it defers to the
 * default resolver.
 */
using System.Runtime.Serialization;
using System.Xml;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.UUE.CoreCommon.Toasts;

public static class ToastSerializer
{
    private static readonly Type[] KnownTypes =
    [
        typeof(ToastAdaptiveProgressBar),
        typeof(ToastAdaptiveGroup),
        typeof(ToastAdaptiveText),
        typeof(ToastAdaptiveImage)
    ];

    public static T Deserialize<T>(string xml)
    {
        try
        {
            using var outStream = new MemoryStream();

            var propertyBytes = System.Text.Encoding.UTF8.GetBytes(xml);

            outStream.Write(propertyBytes, 0, propertyBytes.Length);
            outStream.Position = 0;

            using var reader = XmlDictionaryReader.CreateDictionaryReader(XmlReader.Create(outStream));
            var serializer = new DataContractSerializer(typeof(T), KnownTypes);
            // Passing false for verifyObjectName means the root element name is not checked
            // against T.
            var configuration = serializer.ReadObject(reader, false, new VisualChildrenDataContractResolver(KnownTypes));
            // A null read yields default(T), which is null for reference types.
            return configuration == null ? default : (T)configuration;
        }
        catch (Exception)
        {

            throw;
        }

    }

    public static string Serialize<T>(T instance)
    {
        var serializer = new DataContractSerializer(typeof(T), KnownTypes);
        using var writer = new StringWriter();
        using var xmlWriter = new XmlTextWriter(writer) { Formatting = System.Xml.Formatting.Indented};

        serializer.WriteObject(xmlWriter, instance);
        return writer.GetStringBuilder().ToString();
    }
}

internal class VisualChildrenDataContractResolver(Type[] knownTypes) : DataContractResolver
{
    private readonly Type[] _knownTypes = knownTypes;

    /// <summary>
    /// Matches names of the form "FullName, Torritix.Enterprise.Client.Framework.Contract";
    /// anything else falls back to the default resolver.
    /// </summary>
    public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver) =>
        _knownTypes.FirstOrDefault(type => typeName == type.FullName + ", Torritix.Enterprise.Client.Framework.Contract") ??
        knownTypeResolver.ResolveName(typeName, typeNamespace, null, knownTypeResolver);

    /// <summary>
    /// Writing always goes through the default resolver, with a null declared type.
    /// </summary>
    public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace) =>
        knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
}
