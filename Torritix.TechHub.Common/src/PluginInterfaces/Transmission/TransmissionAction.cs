namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>The result a transmitter gives for one transmission, and what the transmission manager does next.</summary>
public abstract class TransmissionAction : ITransmissionResultAction
{
    public abstract TransmissionResult Result { get; }

    public string Message { get; init; } = string.Empty;

    /// <summary>The data was transmitted.</summary>
    public sealed class Success : TransmissionAction
    {
        public override TransmissionResult Result => TransmissionResult.Success;
    }

    /// <summary>Try again at once, after refreshing the proxy if asked.</summary>
    public sealed class RetryImmediately : TransmissionAction
    {
        public override TransmissionResult Result => TransmissionResult.FailureRetryImmediately;

        public bool RefreshProxy { get; init; }
    }

    /// <summary>Queue the data again, not before <see cref="MinimumWaitTime"/>.</summary>
    public sealed class RetryLater : TransmissionAction
    {
        public override TransmissionResult Result => TransmissionResult.FailureRetryLater;

        public TimeSpan MinimumWaitTime { get; init; }

        public bool RefreshProxy { get; init; }
    }

    /// <summary>Don't transmit the data again.</summary>
    public sealed class Ignore : TransmissionAction
    {
        public override TransmissionResult Result => TransmissionResult.FailureIgnore;
    }
}
