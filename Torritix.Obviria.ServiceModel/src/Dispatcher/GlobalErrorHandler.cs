/*
 * Turns fault replies on the client into typed exceptions. A fault that carries a
 * DetailTypeFullName header in the handler's namespace has that header read as a type name and its
 * body deserialized as a SOAP 1.2 Fault. That Fault is converted into a FaultException of the
 * named detail type and thrown from the inspector; all other replies pass through unchanged.
 */
using Torritix.Obviria.FrameworkCore.Diagnostics;
using Torritix.Obviria.ServiceModel.Schema;

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Obviria.ServiceModel.Dispatcher
{
    public sealed class GlobalErrorHandler : IClientMessageInspector
    {
        private const string DETAIL_TYPE_FULL_NAME_NAME = "DetailTypeFullName";

        private const string HEADER_NAMESPACE = "http://global.schema.org/globalerrorhandler";

        private const string FAULT_ACTION = "http://schemas.microsoft.com/net/2005/12/windowscommunicationfoundation/dispatcher/fault";

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (reply.IsFault)
            {
                MessageHeaders objHeaders = reply.Headers;

                Int32 intDetailTypeFullNameIndex = objHeaders.FindHeader(DETAIL_TYPE_FULL_NAME_NAME, HEADER_NAMESPACE);

                // FindHeader returns -1 when the header is absent, so faults without it are not
                // changed here.
                if (-1 != intDetailTypeFullNameIndex)
                {
                    using (XmlDictionaryReader objHeaderReader = objHeaders.GetReaderAtHeader(intDetailTypeFullNameIndex))
                    using (XmlDictionaryReader objBodyReader = reply.GetReaderAtBodyContents())
                    {
                         var xmlSerializer = new XmlSerializer(typeof(Fault));
                        
                        String strDetailTypeFullName = objHeaderReader.ReadString();

                        var objFaultException = ((Fault)xmlSerializer.Deserialize(objBodyReader)).ToFaultException(strDetailTypeFullName);

                        if( null != objFaultException)
                        {
                            throw objFaultException;
                        }

                        // Reached only when the conversion returns null, so a fault with the
                        // header never reaches the caller as a plain reply.
                        throw new InvalidOperationException("Unable to translate received fault exception into a concrete type");
                    }
                }
            }
        }
    }
}
