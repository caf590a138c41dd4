/*
 * Base for all contract proxies: keeps the caller's ClientInfo and router, and sends each call as
 * the contract interface's simple name, such as "IPrivacy", plus a method name and arguments.
 */
using Torritix.Enterprise.Client.Framework;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal class Proxy<TInterface>
        where TInterface : IContract
    {
        private readonly ClientInfo _ClientInfo;
        private readonly ICommandRouter _CommandRouter;

        protected Proxy(ClientInfo clientInfo, ICommandRouter commandRouter)
        {
            this._ClientInfo = clientInfo;
            this._CommandRouter = commandRouter;
        }

        protected T Execute<T>(string methodName, params object[] args)
        {
            // A null result stays null for reference types but throws NullReferenceException when
            // T is a value type such as bool.
            return (T)_CommandRouter.Execute(_ClientInfo, typeof(TInterface).Name, methodName, args);
        }

        protected void Execute(string methodName, params object[] args)
        {
            _CommandRouter.Execute(_ClientInfo, typeof(TInterface).Name, methodName, args);
        }
    }
}
