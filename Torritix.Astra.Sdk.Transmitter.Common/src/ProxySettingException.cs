using System;
using System.Net;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{

    [Serializable()]
    public class ProxySettingException : WebException
    {
        //
        // Initializes a new instance of the ProxySettingException class.
        //
        public ProxySettingException()
        {
        }


        //
        // Initializes a new instance of the ProxySettingsException class with the specified error message.
        //

        public ProxySettingException(string message) : base(message)
        {
        }


        //
        // Initializes a new instance of the ProxySettingsException class with a specified error message and innner exception.
        //

        public ProxySettingException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
