namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// Allows the concurrency in ProcessRequest to be controlled.
    /// </summary>
    internal interface IConcurrencyControl
    {
        /// <summary>Gets a value indicating whether the interface shall allow concurrent calls of ProcessRequest.</summary>
        public bool AllowConcurrentCalls { get; init; }
    }
}
