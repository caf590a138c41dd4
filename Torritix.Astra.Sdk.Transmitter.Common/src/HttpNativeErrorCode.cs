namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>The native socket/WinHTTP error codes that mean no internet connection.</summary>
    public enum HttpNativeErrorCode
    {
        /// <summary>WSAENETDOWN: the network is down.</summary>
        NetworkDown = 10050,

        /// <summary>WSAENETUNREACH: the network can't be reached.</summary>
        NetworkUnreachable = 10051,

        /// <summary>WSAHOST_NOT_FOUND: no such host is known.</summary>
        HostNotFound = 11001,

        /// <summary>WSATRY_AGAIN: the host name lookup failed for now.</summary>
        TryAgain = 11002,

        /// <summary>ERROR_WINHTTP_NAME_NOT_RESOLVED.</summary>
        NameNotResolved = 12007,

        /// <summary>ERROR_WINHTTP_CANNOT_CONNECT.</summary>
        CannotConnect = 12029,
    }
}
