using Torritix.Astra.Sdk.Transmitter.Common.DTO;


namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>The configurations held in memory until they expire.</summary>
    public sealed class CachePolicy
    {
        public static CachePolicy Instance { get; } = new();

        private readonly Dictionary<Type, (CachedConfiguration Config, DateTime Until)> _cache = new();

        public void AddOrchestrationConfigToMemoryCache(OrchestrationConfiguration config) => Add(config);

        public void AddSerializationConfigToMemoryCache(SerializationConfiguration config) => Add(config);

        public void AddEndpointConfigToMemoryCache(EndpointConfiguration config) => Add(config);

        private void Add(CachedConfiguration config)
        {
            lock (_cache)
            {
                _cache[config.GetType()] = (config, DateTime.Now.AddMinutes(config.CacheTimeInMinutes));
            }
        }
    }
}
