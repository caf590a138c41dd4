using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;

namespace Torritix.D3.Core.Helpers
{
    public class DdaNetworkAvailabilityEventArgs : EventArgs
    {
        public DdaNetworkAvailabilityEventArgs(bool isAvailable) => IsAvailable = isAvailable;
        public bool IsAvailable { get; }
    }

    /// <summary>The machine's network state: available, metered (the Windows media-cost setting), and its changes.</summary>
    public class NetworkInterfaceWrapper : INetworkInterfaceWrapper
    {
        const string MediaCostKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\DefaultMediaCost";
        EventHandler<DdaNetworkAvailabilityEventArgs> _changed;

        public bool IsInternetAvailable() => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>True when the active interface's media type is set to cost 2 (metered).</summary>
        public bool IsConnectionMetered()
        {
            var active = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
            var media = active?.NetworkInterfaceType switch
            {
                NetworkInterfaceType.Wireless80211 => "WiFi",
                NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => "4G",
                _ => "Ethernet"
            };
            using var key = Registry.LocalMachine?.OpenSubKey(MediaCostKey);
            return Convert.ToInt32(key?.GetValue(media) ?? 1, CultureInfo.InvariantCulture) == 2;
        }

        public event EventHandler<DdaNetworkAvailabilityEventArgs> NetworkAvailabilityChanged
        {
            add { if (_changed == null) NetworkChange.NetworkAvailabilityChanged += OnChanged; _changed += value; }
            remove { _changed -= value; if (_changed == null) NetworkChange.NetworkAvailabilityChanged -= OnChanged; }
        }

        void OnChanged(object sender, NetworkAvailabilityEventArgs e) => _changed?.Invoke(this, new DdaNetworkAvailabilityEventArgs(e.IsAvailable));
    }

    /// <summary>Writes D3's start-up milestones to the Windows Application event log.</summary>
    public static class EventLogHelper
    {
        public const string Source = "Torritix Digital Delivery";

        public static void WriteEvent(string message)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                    EventLog.WriteEntry(Source, message, EventLogEntryType.Information);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.Security.SecurityException || ex is System.ComponentModel.Win32Exception)
            {
                Trace.WriteLine($"{Source}: {message}");
            }
        }
    }

    /// <summary>An entry for the event log, written by the caller through <see cref="EventLogHelper"/>.</summary>
    public class EventViewerLog : IDisposable
    {
        public string EventLogData { get; set; }
        public void Dispose() => EventLogData = null;
    }
}
