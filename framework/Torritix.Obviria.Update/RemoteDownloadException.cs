using System;

namespace Torritix.Obviria.Update
{
    /// <summary>A download that could not be carried out (connection, transfer or file write).</summary>
    public class RemoteDownloadException : Exception
    {
        public RemoteDownloadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
