/*
 * Routes a URI by its host name to a registered factory, asks that factory for a path handler
 * matching the URI scheme, and returns what that handler yields for the absolute path. Hosts are
 * matched with the dictionary's default case-sensitive comparison, and an unregistered host raises
 * ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
	public sealed class UriHandler
	{
		readonly Dictionary<String, IUriPathHandlerFactory> _HostNameToProviderFactoryMap = new Dictionary<String, IUriPathHandlerFactory>();

		public void AddBinding(String strHostName, IUriPathHandlerFactory objPathHandlerFactory)
		{
			this._HostNameToProviderFactoryMap.Add(strHostName, objPathHandlerFactory);
		}

		public Object Handle(Uri objUri)
		{
			if (this._HostNameToProviderFactoryMap.TryGetValue(objUri.Host, out var objHandlerFactory))
			{
				return objHandlerFactory.GetUriPathHandler(objUri.Scheme).Handle(objUri.AbsolutePath);
			}

			throw new ArgumentException($"Host name in '{objUri.OriginalString}' is not supported by '{nameof(UriHandler)}'");
		}
	}
}
