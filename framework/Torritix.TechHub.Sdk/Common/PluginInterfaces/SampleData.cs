namespace Torritix.TechHub.Sdk.Common.PluginInterfaces;

/// <summary>How a dependency's samples were picked from storage.</summary>
public enum RetrievalOptions
{
    /// <summary>Every sample in the time range.</summary>
    Range,
    /// <summary>The newest sample.</summary>
    Newest,
    /// <summary>The newest sample before the range and the next ones.</summary>
    NewestAndNext
}

/// <summary>A stored item handed to an analysis or alert method as input.</summary>
public record SampleData(IDatatypeItem Data, RetrievalOptions Flag);

/// <summary>
/// A plugin produces the metadata of the datatypes it supports.
/// </summary>
public interface IMetadataProducer<out T>
{
    IEnumerable<T> GetDatatypeMetadata();
}
