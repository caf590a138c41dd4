namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>The host's persistent storage for the SDK's caches: a getter and a writer by key, both optional.</summary>
    public static class DataPersistentStorageSubscriber
    {
        public static Func<string, string>? GetCache { get; set; }

        public static Action<string, string>? OnCacheModification { get; set; }
    }
}
