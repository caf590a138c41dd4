/*
 * Defines a serializable SecurityException subtype whose three constructors pass their arguments
 * straight to the base class without adding state.
 */
using System;
using System.Security;


namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class DataSecurityException : SecurityException
    {
        public DataSecurityException()
        {

        }
        public DataSecurityException(string message) : base(message)
        {
            
        }
        public DataSecurityException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
