using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;

namespace Torritix.Obviria.FrameworkCore.Net
{
  /// <summary>
  /// Handles the Web Proxy authentication
  /// </summary>
  public sealed class Proxy
  {
    #region Private Constants

    private const string EXPLORER_PROCESS_NAME = "explorer";

    #endregion

    #region Private Methods
    #region GenerateImpersonatedProxy
    /// <summary>
    /// Resolves the system web proxy for the seed address while impersonating the
    /// user of the current session
    /// </summary>
    /// <returns>
    /// ProxyData object containing the resolved proxy address and the default network
    /// credentials, or null if no user shell is running or the address is not proxied
    /// </returns>
    #endregion
    private static ProxyData GenerateImpersonatedProxy(Uri seedUri)
    {
      try
      {
        // A running explorer process is taken as the sign that a user shell session exists;
        // without one no proxy is resolved.
        if (Process.GetProcessesByName(EXPLORER_PROCESS_NAME).FirstOrDefault() == null)
        {
          return null;
        }

        var userCtx = Torritix.Obviria.FrameworkCore.Shell.ImpersonationContext.FromCurrentSession("");
        // The system proxy is resolved under the session user's identity, so the user's proxy
        // settings apply rather than the service account's.
        using (userCtx.Impersonate())
        {
          var actualProxyUri = WebRequest.GetSystemWebProxy().GetProxy(seedUri);
          // GetProxy returns the seed address itself when the address is bypassed or no proxy is
          // set; that case is treated as no proxy.
          if (!actualProxyUri.Equals(seedUri))
          {
            return new ProxyData()
            {
              Credential = CredentialCache.DefaultNetworkCredentials,
              Uri = actualProxyUri
            };
          }
          else
          {
            return null;
          }
        }
      }
      catch (SecurityException)
      {
      }
      catch (ArgumentNullException)
      {
      }
      catch (InvalidOperationException)
      {
      }

      // These three exceptions also end in null, so callers cannot tell a failure apart from
      // having no proxy.
      return null;
    }
    #endregion

    #region Public Methods
    #region AutoSelect
    /// <summary>
    /// Selects the web proxy to use for the specified address
    /// </summary>
    /// <param name="seedUri">Address the proxy is resolved for</param>
    /// <returns>Web proxy with the resolved address and credentials, or an empty web proxy</returns>
    #endregion
    public static IWebProxy AutoSelect(Uri seedUri)
    {
      var generatedProxy = GenerateImpersonatedProxy(seedUri);
      if (generatedProxy != null)
      {
        return new WebProxy()
        {
          Address = generatedProxy.Uri,
          Credentials = generatedProxy.Credential
        };
      }
      else
      {
        // An empty WebProxy has no address, so requests made through it go direct rather than
        // using the system default proxy.
        return new WebProxy();
      }
    }
    #endregion
  }
}
