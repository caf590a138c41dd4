namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>The machine has no network, or the server's host can't be resolved.</summary>
    [Serializable]
    public class NoInternetException : Exception
    {
        public NoInternetException(string message) : base(message)
        {
        }
    }
}
