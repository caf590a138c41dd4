namespace Torritix.Astra.Sdk.Transmitter.Common.RetryLogic
{
    /// <summary>The retry state the SDK shares between its uploads.</summary>
    public sealed class RetryEntities
    {
        private static readonly RetryEntities Instance = new();

        public static RetryEntities GetInstance() => Instance;
    }
}
