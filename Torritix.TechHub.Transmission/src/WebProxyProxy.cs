using System;
using System.Net;

namespace Torritix.TechHub.Transmission;

/// <summary>
/// This class is provided so each <see cref="WebProxyHelper"/> can have its own <see cref="IWebProxy"/>, but we don't have to recreate a full WebRequest
/// to insert the proper proxy configuration.
/// </summary>
internal class WebProxyProxy : IWebProxy
{
    /// <summary>
    /// Not readonly so SetWebProxy can swap the target while callers keep the same wrapper
    /// instance.
    /// </summary>
    private IWebProxy _webProxy;
    public WebProxyProxy(IWebProxy webProxy)
    {
        _webProxy = webProxy;
    }

    public ICredentials? Credentials
    {
        get => _webProxy.Credentials;
        set => _webProxy.Credentials = value;
    }

    public Uri GetProxy(Uri destination)
    {
        return _webProxy.GetProxy(destination);
    }

    public bool IsBypassed(Uri host)
    {
        return _webProxy.IsBypassed(host);
    }

    /// <summary>
    /// Later GetProxy, IsBypassed and Credentials calls go to the new proxy; credentials set on the
    /// old one do not carry over.
    /// </summary>
    public void SetWebProxy(IWebProxy webProxy)
    {
        _webProxy = webProxy;
    }
}
