using Google.Protobuf;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation
{
    /// <summary>
    /// What every datatype item carries: the item, when it was made, by which plugin, and the message's bytes.
    /// </summary>
    public abstract class DatatypeItem : IDatatypeItem
    {
        public ItemId ItemId { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public Guid PluginId { get; set; }

        public Version PluginVersion { get; set; }

        public byte[] SerializedBlob { get; set; }

        public object Clone() => MemberwiseClone();
    }

    /// <summary>A collected item of a datatype.</summary>
    public class CollectionDatatypeItem : DatatypeItem, ICollectionDatatypeItem
    {
        public TimeSpan? Interval { get; set; }

        public CollectionId CollectionId { get; set; }

        public long Id { get; set; }
    }

    /// <summary>A collected item, made from the datatype's message.</summary>
    public class CollectionDatatypeItem<T> : CollectionDatatypeItem where T : IMessage<T>
    {
        public CollectionDatatypeItem(T data, ItemId itemId, DateTimeOffset timestamp)
        {
            Data = data;
            ItemId = itemId;
            Timestamp = timestamp;
            SerializedBlob = data.ToByteArray();
        }

        public T Data { get; }
    }
}

namespace Torritix.TechHub.Common
{
    using Torritix.TechHub.Common.PluginInterfaces.Analytics;
    using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

    /// <summary>An analysis result item.</summary>
    public class AnalysisDatatypeItem : DatatypeItem, IAnalysisDatatypeItem
    {
        public IEnumerable<(DatatypeId DatatypeId, CollectionInfo Collection)> CollectionDetails { get; set; } = [];

        public AnalysisId AnalysisId { get; set; }

        public DateTimeOffset FromTime { get; set; }

        public DateTimeOffset ToTime { get; set; }

        public AnalysisType AnalysisType { get; set; }

        public double InputQuality { get; set; }

        public double? AnalysisScore { get; init; }
    }

    /// <summary>An analysis result item, made from the datatype's message.</summary>
    public class AnalysisDatatypeItem<T> : AnalysisDatatypeItem where T : IMessage<T>
    {
        public AnalysisDatatypeItem(T data, ItemId itemId, DateTimeOffset timestamp)
        {
            Data = data;
            ItemId = itemId;
            Timestamp = timestamp;
            SerializedBlob = data.ToByteArray();
        }

        public T Data { get; }
    }

    /// <summary>An alert item.</summary>
    public class AlertDatatypeItem : DatatypeItem, IAlertDatatypeItem
    {
        public double InputQuality { get; set; }

        public double? AlertScore { get; init; }

        public AlertId? AlertId { get; set; }

        public AlertType AlertType { get; set; }

        public DateTimeOffset? FromTime { get; set; }

        public DateTimeOffset? ToTime { get; set; }

        public IEnumerable<(DatatypeId AlertDatatypeId, CollectionInfo Collection)> CollectionDetails { get; set; } = [];

        public IEnumerable<(DatatypeId AlertDatatypeId, AnalysisInfo Analysis)> AnalysisDetails { get; set; } = [];
    }

    /// <summary>An alert item, made from the datatype's message.</summary>
    public class AlertDatatypeItem<T> : AlertDatatypeItem where T : IMessage<T>
    {
        public AlertDatatypeItem(T data, ItemId itemId, DateTimeOffset timestamp)
        {
            Data = data;
            ItemId = itemId;
            Timestamp = timestamp;
            SerializedBlob = data.ToByteArray();
        }

        public T Data { get; }
    }
}
