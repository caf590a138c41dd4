namespace QuavaviaAudioCommon
{
    /// <summary>
    /// Why a controller call failed; carried by QuavaviaAudioException.
    /// </summary>
    public enum QuavaviaAudioErrorCode
    {
        UndefinedError,
        DriverNotInstalled,
        PlatformNotSupported,
        RPCFailure,
        ValueNotSupported
    }
}
