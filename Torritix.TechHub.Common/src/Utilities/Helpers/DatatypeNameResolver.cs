using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.Utilities.Helpers;

/// <summary>A datatype's name, as its metadata gives it, for log entries; an unknown datatype shows its id.</summary>
public static class DatatypeNameResolver
{
    public static string GetName(DatatypeId datatypeId) => DatatypeMetadataVault.GetMetadata(datatypeId)?.Name ?? datatypeId.ToString();

    public static string GetNameAndId(DatatypeId datatypeId) => $"{GetName(datatypeId)} ({datatypeId})";
}
