/*
 * Implements the client message inspector hooks without acting on messages: no correlation state
 * is returned before a request is sent, and replies pass through unchanged.
 */
using Torritix.Obviria.FrameworkCore.Diagnostics;
using Torritix.Obviria.ServiceModel.Schema;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml.Serialization;

namespace Torritix.Obviria.ServiceModel.Dispatcher
{
    public sealed class DebugMessageInspector : IClientMessageInspector
    {
        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {

        }
    }
}
