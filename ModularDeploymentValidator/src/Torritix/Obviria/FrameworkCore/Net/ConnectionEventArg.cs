using System;

namespace Torritix.Obviria.FrameworkCore.Net
{
  /// <summary>
  /// Provides data for the connection status changed event.
  /// </summary>
  public sealed class ConnectionEventArg : EventArgs
  {
    /// <summary>
    /// Gets the network connectivity of the system.
    /// </summary>
    public Connectivity ConnectionStatus { get; private set; }

    /// <summary>
    /// Gets the network cost of the system.
    /// </summary>
    public CostType Cost { get; private set; }

    // internal prevent outside derived from this class
    internal ConnectionEventArg(IConnectivityStatus profile)
    {
      // The values are copied out of the status, so the event arguments do not depend on the
      // status object afterwards.
      ConnectionStatus = profile.ConnectionStatus;
      Cost = profile.Cost;
    }
  }

}
