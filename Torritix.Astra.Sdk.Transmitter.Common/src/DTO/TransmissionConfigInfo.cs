namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    /// <summary>The transmission configuration the server hands out: orchestration, serialization and endpoints, each cached for a time.</summary>
    public class TransmissionConfigInfo
    {
        public string? ConfigurationGroupKey { get; set; }

        public bool Enable { get; set; }

        public OrchestrationConfiguration OrchestrationConfig { get; set; } = new();

        public SerializationConfiguration SerializationConfig { get; set; } = new();

        public EndpointConfiguration EndpointConfiguration { get; set; } = new();
    }

    /// <summary>A configuration section and how long it may be cached.</summary>
    public abstract class CachedConfiguration
    {
        public bool Enable { get; set; }

        public string? RuleKey { get; set; }

        public bool ShouldUseCache { get; set; }

        public int CacheTimeInMinutes { get; set; }

        public DateTime ExpiryDateTime { get; set; }
    }

    public class OrchestrationConfiguration : CachedConfiguration
    {
        public string? Json { get; set; }
    }

    public class SerializationConfiguration : CachedConfiguration
    {
        public SchemaConfiguration SchemaConfiguration { get; set; } = new();
    }

    /// <summary>The per-schema serialization settings ("schemaId:version:priority").</summary>
    public class SchemaConfiguration
    {
        public List<SchemaSerialization>? Configurations { get; set; }
    }

    public class SchemaSerialization
    {
        public string? Id { get; set; }

        public int SerializationType { get; set; }
    }

    public class EndpointConfiguration : CachedConfiguration
    {
        public string? Json { get; set; }
    }
}
