using NETWORKLIST;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Torritix.Obviria.FrameworkCore.Net
{
  /// <summary>
  /// Provides methods and members to check the connectivity status of active network interfaces.
  /// </summary>
  public sealed class ConnectivityManager : INetworkListManagerEvents, INetworkConnectionCostEvents
  {
    #region Constants

    /// <summary>
    /// Address family values written at the start of the sockaddr bytes passed to the cost manager.
    /// </summary>
    private const ushort NLM_AF_INET = 2;
    private const ushort NLM_AF_INET6 = 23;
    /// <summary>
    /// Fixed buffer size for NLM_SOCKADDR.data; the IPv4 and IPv6 layouts written later use only
    /// its first bytes.
    /// </summary>
    private const int NLM_SOCKADDR_DATA_SIZE = 128;

    #endregion
    #region Private Member Variables

    private object _monitorLock = new object();
    private bool _isMonitoring;
    private object _statusLock = new object();
    private IConnectivityStatus _prevMonitoredStatus;
    /// <summary>
    /// -1 means not advised. Unsubscribe only unadvises cookies greater than zero.
    /// </summary>
    private int _icookieCost = -1;
    private int _icookieConnectivity = -1;
    NetworkListManager _nlmManager;
    IConnectionPoint _icpCost;
    IConnectionPoint _icpConnectivity;

    #endregion
    #region Private Properties

    /// <summary>
    /// Callbacks can arrive on COM threads, so the last reported status is read and written under
    /// its own lock.
    /// </summary>
    private IConnectivityStatus PreviousConnectivityStatus
    {
      get
      {
        lock (_statusLock)
        {
          return _prevMonitoredStatus;
        }
      }
      set
      {
        lock (_statusLock)
        {
          _prevMonitoredStatus = value;
        }
      }
    }

    #endregion
    #region Public Events

    /// <summary>
    /// Notifies when detecting a change in network connectivity and/or cost.
    /// </summary>
#pragma warning disable 0067
    public event EventHandler<ConnectionEventArg> EventConnectionChanged;
#pragma warning restore 0067

    #endregion
    #region Public Methods

    #region ConnectivityManager Constructor

    /// <summary>
    /// Initializes a new instance backed by the Windows network list manager.
    /// </summary>
    public ConnectivityManager()
    {
      // The NetworkListManager COM object is created from its CLSID.
      _nlmManager = (NetworkListManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
    }

    #endregion
    #region StartEventMonitoring Method

    /// <summary>
    /// Creates event monitoring to listen for network connectivity and/or cost changes.
    /// </summary>
    public void StartEventMonitoring()
    {
      // Monitoring without a handler is refused, because changes would be detected but reported to
      // no one.
      if (EventConnectionChanged == null)
      {
        throw new ArgumentNullException("Missing EventConnectionChanged EventHandler");
      }

      // The lock and flag together make repeated Start calls subscribe only once.
      lock (_monitorLock)
      {
        if (!_isMonitoring)
        {
          SubscribeNetworkChangedEvent();

          _isMonitoring = true;
        }
      }
    }

    #endregion
    #region StopEventMonitoing Method

    /// <summary>
    /// Destroys event monitoring to stop listening for network connectivity and/or cost changes.
    /// </summary>
    public void StopEventMonitoring()
    {
      lock (_monitorLock)
      {
        if (_isMonitoring)
        {
          UnubscribeNetworkChangedEvent();

          _isMonitoring = false;
        }
      }
    }

    #endregion
    #region GetConnectivityStatus Method

    /// <summary>
    /// Indicates the connectivity and/or cost status of the system.
    /// </summary>
    /// <returns>
    /// IConnectivityStatus.
    /// </returns>
    public IConnectivityStatus GetConnectivityStatus()
    {
      Connectivity objConnectionStatus = Connectivity.Unknown;
      CostType objCostStatus = CostType.Unknown;

      try
      {
        // Only IPv4 or IPv6 internet connectivity counts as connected; local-only connectivity
        // leaves the status Unknown.
        if ((_nlmManager.GetConnectivity() & (
                NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET |
                NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET)) == 0)
        {
          Trace.WriteLine("No network connectivity.");
        }
        else
        {
          // Connection is valid!
          objConnectionStatus = Connectivity.Connected; 

          // Windows 8 is version 6.2. Before that, cost is taken from whether any mobile broadband
          // connection is active.
          if (!IsSystemWin8OrAbove())
          {
            // under Windows 7, we need to check whether any WWAN connection is connected 
            objCostStatus = MbnApi.IsAnyWWANConnection() ? CostType.Metered : CostType.Unmetered;
          }
          else
          { // under Windows 8, we need to check whether the connection is metered
            var upAndRunningAdapters =
                from item in NetworkInterface.GetAllNetworkInterfaces()
                where item.NetworkInterfaceType != NetworkInterfaceType.Loopback && item.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                    && item.OperationalStatus == OperationalStatus.Up
                select item;

            // When no adapter is up and usable, the cost stays Unknown even though the system is
            // connected.
            if (upAndRunningAdapters != null && upAndRunningAdapters.Count() > 0)
            {
              foreach (var upAndRunningAdapt in upAndRunningAdapters)
              {
                // Only the first IPv4 or IPv6 unicast address of each adapter is used to query
                // cost.
                var ipaddr = (from ip in upAndRunningAdapt.GetIPProperties().UnicastAddresses
                              select ip.Address)
                    .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork
                                               || address.AddressFamily == AddressFamily.InterNetworkV6);
                if (ipaddr == null)
                {
                  Trace.WriteLine("Cannot find any IPv4/IPv6 address on interface " + upAndRunningAdapt.Id);
                  continue;
                }

                objCostStatus = IsMeteredConnection(ipaddr) ? CostType.Metered : CostType.Unmetered;

                // The first metered adapter decides the result; otherwise the last adapter checked
                // sets the cost.
                if (objCostStatus == CostType.Metered)
                {
                  // if any connection is metered, we regards the system as metered
                  break;
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is swallowed, and whatever values were set before it are returned; either
        // may still be Unknown.
        Trace.WriteLine(ex);
      }

      return new ConnectivityStatus(objCostStatus, objConnectionStatus);
    }
    #endregion
    #region ConnectionCostChanged Method
    /// <summary>
    /// Occurs when the network cost changes
    /// </summary>
    /// <param name="connectionId">Network connection ID to its guid</param>
    /// <param name="newCost">New cost</param>
    #endregion
    public void ConnectionCostChanged(Guid connectionId, uint newCost)
    {
      try
      {
        // The exception is traced and rethrown, which sends it back to the calling COM notifier.
        NotifyIfNecessary();
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
        throw;
      }
    }

    #region ConnectionDataPlanStatusChanged Method
    /// <summary>
    /// Listener method (ignored). Needed to satisfy INetworkConnectionCostEvents method requirements.
    /// </summary>
    /// <param name="connectionId">Connection ID</param>
    #endregion
    public void ConnectionDataPlanStatusChanged(Guid connectionId)
    {
      // Do nothing here
    }
    #region ConnectivityChanged Method
    /// <summary>
    /// Occurs when the network connectivity changes
    /// </summary>
    /// <param name="newConnectivity">New connectivity type</param>
    #endregion
    public void ConnectivityChanged(NLM_CONNECTIVITY newConnectivity)
    {
      Trace.WriteLine("Current connectivity is changed to " + newConnectivity + ".");

      try
      {
        NotifyIfNecessary();
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
        throw;
      }
    }
    #endregion
    #region Private Methods

    private bool IsSystemWin8OrAbove()
    {
      // Version 6.2 or higher counts as Windows 8 or later. Without an application manifest, newer
      // Windows can still report 6.2.
      return Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2);
    }

    private void SubscribeNetworkChangedEvent()
    {
      // The connection point container gives access to the NLM event sinks.
      var pConnectionContainer = _nlmManager as IConnectionPointContainer;
      if (pConnectionContainer == null)
      {
        throw new ArgumentNullException();
      }

      try
      {
        {
          // Subscribe for connectivity status change notification.
          Guid eventGuid = typeof(INetworkListManagerEvents).GUID;
          // The connectivity connection point is found and advised first; its cookie is kept so it
          // can be unadvised later.
          pConnectionContainer.FindConnectionPoint(ref eventGuid, out _icpConnectivity);
          _icpConnectivity.Advise(this, out _icookieConnectivity);
        }

        // NLM_CONNECTION_COST is supported after Windows 8
        if (IsSystemWin8OrAbove())
        {
          // Subscribe for connection cost change notification.
          Guid eventGuid = typeof(INetworkConnectionCostEvents).GUID;
          pConnectionContainer.FindConnectionPoint(ref eventGuid, out _icpCost);
          _icpCost.Advise(this, out _icookieCost);
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
        throw;
      }
    }

    private void UnubscribeNetworkChangedEvent()
    {
      try
      {
        // A cookie of zero or less means that sink was never advised, so it is skipped.
        if (_icookieConnectivity > 0)
        {
          _icpConnectivity.Unadvise(_icookieConnectivity);
        }
        if (IsSystemWin8OrAbove() && _icookieCost > 0)
        {
          _icpCost.Unadvise(_icookieCost);
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
        throw;
      }
    }

    private static NLM_SOCKADDR ConvertIPAddressToNLMSockAddr(IPAddress address)
    {
      if (address.AddressFamily != AddressFamily.InterNetwork
          && address.AddressFamily != AddressFamily.InterNetworkV6)
      {
        throw new NotImplementedException("Not support address family other then IPv4 and IPv6.");
      }

      // Layout matches SOCKADDR_IN / SOCKADDR_IN6: a 2-byte family, a 2-byte port of zero, then
      // for IPv4 the address (4 bytes from GetAddressBytes), its zero padding left as the buffer
      // holds it. For IPv6 the layout is flowinfo of zero, the 16-byte address, then the scope id.
      var sockAddr = new NLM_SOCKADDR { data = new byte[NLM_SOCKADDR_DATA_SIZE] };
      using (var writer = new BinaryWriter(new MemoryStream(sockAddr.data)))
      {
        if (address.AddressFamily == AddressFamily.InterNetwork)
        {
          writer.Write((ushort)NLM_AF_INET);
          writer.Write((ushort)0);
          writer.Write(address.GetAddressBytes());
        }
        else if (address.AddressFamily == AddressFamily.InterNetworkV6)
        {
          writer.Write((ushort)NLM_AF_INET6);
          writer.Write((ushort)0);
          writer.Write(0U);
          writer.Write(address.GetAddressBytes());
          // ScopeId is written as 8 bytes, 4 more than the sockaddr scope field; the extra zero
          // bytes fall inside the unused part of the 128-byte buffer.
          writer.Write((ulong)address.ScopeId);
        }
      }

      return sockAddr;
    }

    private bool IsMeteredConnection(IPAddress ipaddr)
    {
      try
      {
        var sockAddr = ConvertIPAddressToNLMSockAddr(ipaddr);

        if ((_nlmManager as INetworkCostManager) != null)
        {
          uint objCost;
          (_nlmManager as INetworkCostManager).GetCost(out objCost, ref sockAddr);
          // Anything without the unrestricted flag counts as metered, including fixed and variable
          // costs.
          if (!((NLM_CONNECTION_COST)objCost).HasFlag(NLM_CONNECTION_COST.NLM_CONNECTION_COST_UNRESTRICTED))
          {
            return true;
          }
        }
      }
      catch (COMException ex)
      {
        // On Windows 8.1 or above, there will be no sample interface in WINS environment until the network connects(HRESULT 0x80070490)
        if (ex.ErrorCode != unchecked((int)0x80070490))
        {
          Trace.WriteLine(ex);
          throw;
        }
        else
        {
          Trace.WriteLine("There is no available interface matching the specified interface ID.");
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
        throw;
      }

      return false;
    }

    private void NotifyIfNecessary()
    {
      var status = GetConnectivityStatus();
      // An event fires only on the first check or when cost or connectivity actually changes, so
      // repeated callbacks do not raise duplicate events.
      if (PreviousConnectivityStatus == null
          || status.Cost != PreviousConnectivityStatus.Cost
          || status.ConnectionStatus != PreviousConnectivityStatus.ConnectionStatus)
      {
        // The stored status is updated before the handlers run, so a handler that triggers another
        // check sees the new baseline.
        PreviousConnectivityStatus = status;
        EventConnectionChanged?.Invoke(this, new ConnectionEventArg(status));
      }
    }

    #endregion
  }

  /// <summary>
  /// Wraps the network connectivity status of the system.
  /// </summary>
  public class ConnectivityStatus : IConnectivityStatus
  {
    #region Public Properties

    /// <summary>
    /// Gets the network cost of the system.
    /// </summary>
    public Torritix.Obviria.FrameworkCore.Net.CostType Cost { get; private set; }

    /// <summary>
    /// Gets the network connectivity of the system.
    /// </summary>
    public Torritix.Obviria.FrameworkCore.Net.Connectivity ConnectionStatus { get; private set; }

    #endregion
    #region ConnectivityStatus Constructor

    public ConnectivityStatus(Torritix.Obviria.FrameworkCore.Net.CostType cost, Torritix.Obviria.FrameworkCore.Net.Connectivity status)
    {
      Cost = cost;
      ConnectionStatus = status;
    }

    #endregion
  }
}
