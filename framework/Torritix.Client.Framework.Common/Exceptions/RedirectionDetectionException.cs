using System;

namespace Torritix.Client.Framework.Common.Exceptions
{
    /// <summary>
    /// Thrown when a path the framework is to write leads elsewhere through a link.
    /// </summary>
    public class RedirectionDetectionException : Exception
    {
        public RedirectionDetectionException(string message)
            : base(message)
        {
        }
    }
}
