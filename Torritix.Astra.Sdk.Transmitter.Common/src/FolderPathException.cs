/*
 * Defines a serializable AccessViolationException subtype whose three constructors pass message
 * and inner exception to the base class unchanged.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class FolderPathException : AccessViolationException
    {
        public FolderPathException()
        {

        }
        public FolderPathException(string message) : base(message)
        {

        }
        public FolderPathException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
