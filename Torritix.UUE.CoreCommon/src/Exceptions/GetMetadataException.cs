/*
 * Exception for failures while getting metadata, with the common constructors: none, a message,
 * and a message plus an inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class GetMetadataException : Exception
    {
        public GetMetadataException()
        { }

        public GetMetadataException(string message)
            : base(message)
        { }

        public GetMetadataException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
