namespace Torritix.Astra.Sdk.Transmitter.Common.RetryLogic
{
    /// <summary>What the caller of an upload does next.</summary>
    public enum TransmissionActionResult
    {
        Accept,
        StopAndAccept,
        StopAndReject,
        StopAndRetry,
        RetryLater,
        FailureRetryLater,
        ReRegisterAndRetry,
    }
}
