/*
 * Routes a URI to a handler in two steps: the host picks a registered factory, and the scheme
 * picks a path handler from that factory. The absolute path, which excludes any query, is then
 * passed to that handler, and its result is returned.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    public sealed class UriHandler
    {
        private readonly Dictionary<string, IUriPathHandlerFactory> _HostNameToProviderFactoryMap = new Dictionary<string, IUriPathHandlerFactory>();

        public void AddBinding(string strHostName, IUriPathHandlerFactory objPathHandlerFactory)
        {
            // Dictionary.Add throws ArgumentException if the same host name is bound twice.
            _HostNameToProviderFactoryMap.Add(strHostName, objPathHandlerFactory);
        }

        public object Handle(Uri objUri)
        {
            IUriPathHandlerFactory objPathHandlerFactotry;

            if (_HostNameToProviderFactoryMap.TryGetValue(objUri.Host, out objPathHandlerFactotry))
            {
                return objPathHandlerFactotry.GetUriPathHandler(objUri.Scheme).Handle(objUri.AbsolutePath);
            }

            throw new ArgumentException("Host name in '" + objUri.OriginalString + "' is not supported by 'UriHandler'");
        }
    }
}
