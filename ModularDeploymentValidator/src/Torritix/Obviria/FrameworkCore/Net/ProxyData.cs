using System;
using System.Net;

namespace Torritix.Obviria.FrameworkCore.Net
{
  /// <summary>
  /// Represents a web proxy credential
  /// </summary>
  public sealed class ProxyData
  {
    /// <summary>
    /// Network credential
    /// </summary>
    public NetworkCredential Credential { get; set; }
    /// <summary>
    /// Uri corresponding to the web proxy
    /// </summary>
    public Uri Uri { get; set; }
  }
}
