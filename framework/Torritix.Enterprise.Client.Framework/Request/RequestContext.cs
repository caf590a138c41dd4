using System;
using System.Threading;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Request
{
    /// <summary>
    /// Who a contract call comes from, for the duration of the call: a plugin's contract, or (null) the client of
    /// another process that the router let in.
    /// </summary>
    public sealed class RequestContext : IDisposable
    {
        private static readonly AsyncLocal<RequestContext> _Current = new AsyncLocal<RequestContext>();

        private readonly RequestContext _Previous;

        private RequestContext(Type callerContractType, ExternalRequestContext external)
        {
            CallerContractType = callerContractType;
            External = external ?? (callerContractType == null ? _Current.Value?.External : null);
            _Previous = _Current.Value;
            _Current.Value = this;
        }

        public static RequestContext Current => _Current.Value;

        public Type CallerContractType { get; }

        private ExternalRequestContext External { get; }

        public static RequestContext Create(Type callerContractType) => new RequestContext(callerContractType, null);

        /// <summary>
        /// Opened by the command router around a call from another process.
        /// </summary>
        public static RequestContext CreateExternal(ClientInfo clientInfo) => new RequestContext(null, new ExternalRequestContext(clientInfo));

        /// <summary>
        /// True when the running call comes from outside the agent (a UI, the CLI).
        /// </summary>
        public static bool IsExternal(out ExternalRequestContext context)
        {
            context = _Current.Value?.External;
            return context != null;
        }

        public void Dispose()
        {
            _Current.Value = _Previous;
        }
    }

    public sealed class ExternalRequestContext
    {
        public ExternalRequestContext(ClientInfo clientInfo)
        {
            ClientInfo = clientInfo;
        }

        public ClientInfo ClientInfo { get; }
    }
}
