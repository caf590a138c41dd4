namespace Torritix.TechHub.Common.PluginInterfaces.Transmission;

/// <summary>Indicates the result of a transmission attempt.</summary>
public enum TransmissionResult
{
    /// <summary>Indicates data was successfully transmitted.</summary>
    Success = 1,

    /// <summary>Indicates transmitter should be used on subsequent attempts for the depedency.</summary>
    FailureRetryImmediately,

    /// <summary>Indicates transmittern should be used on subsequent alternating attempts for the dependency until it return Success for a given dependency.</summary>
    FailureRetryLater,

    /// <summary>Indicates transmitter should be ignored in subsequent attempts for the dependency.</summary>
    FailureIgnore
}
