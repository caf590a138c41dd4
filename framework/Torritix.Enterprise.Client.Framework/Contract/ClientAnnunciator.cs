using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator
{
    public interface IClientAnnunciator : IContract
    {
        ConnectionContext RegisterClient(ClientDescriptor descriptor);
        bool UnregisterClient(ClientDescriptor descriptor);
        bool ListenersExist();
        SendMessageResult SendMessage(Message message);
    }

    public class ClientDescriptor
    {
    }

    public class ConnectionContext
    {
    }

    public class Message
    {
    }

    public enum SendMessageResult
    {
        DispatchError,
        Error,
        FailedToDispatch,
        NoListeners,
        SendFailure,
        Success,
    }
}
