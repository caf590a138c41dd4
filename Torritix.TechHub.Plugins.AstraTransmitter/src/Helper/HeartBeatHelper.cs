/*
 * Sends a heartbeat at most once every 24 hours, driven by a static System.Timers.Timer.
 * StartHeartBeatScheduler stores the transmitter, profiles and network settings, then starts the
 * timer, which first fires after five minutes and hourly after that. Each tick runs
 * SendHeartBeatAsync. That method checks that a transmitter and a persistent store exist, checks
 * that 24 hours have passed since the persisted send time and checks that network rules allow
 * heartbeat traffic. It then sends and records the new time. PersistentStore must be set before
 * the first tick, otherwise every tick logs an error and skips the send.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Common.Utilities.Helpers;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Timers;

namespace Torritix.TechHub.Plugins.Helper;

internal static class HeartBeatHelper
{
    /// <summary>
    /// Hourly interval used from the first tick onward, so after a failed or skipped send the next
    /// attempt is about an hour later.
    /// </summary>
    private static readonly TimeSpan _heartBeatDefaultTriggerInterval = TimeSpan.FromHours(1);
    /// <summary>
    /// Delay before the very first tick after the scheduler starts.
    /// </summary>
    private static readonly TimeSpan _heartBeatInitialTriggerInterval = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Stays null until StartScheduler runs; once set, later StartScheduler calls return without
    /// creating a second timer.
    /// </summary>
    private static Timer? _startTimer;
    private static ApplicationProfile? _applicationProfile;
    private static EventProfile? _eventProfile;
    private static IMessageTransmitter? _messageTransmitter;
    private static DateTimePersistentStore? _dateTimePersistentStore;
    private const string HeartbeatSentTimeKey = "HeartbeatSentTime";
    private const string UnableToSendHeartbeat = "Unable to send Heartbeat.";

    /// <summary>
    /// Overwritten on every StartHeartBeatScheduler call, even when the timer already runs, so the
    /// next tick uses the latest settings.
    /// </summary>
    private static NetworkSettings s_networkSettings;

    /// <summary>
    /// Write-only; the store keeps the last heartbeat time across restarts so the 24-hour gap
    /// survives a process restart.
    /// </summary>
    internal static DateTimePersistentStore PersistentStore { set => _dateTimePersistentStore = value; }

    /// <summary>
    /// Repeated calls replace the stored transmitter and profiles but never add a second timer.
    /// </summary>
    public static void StartHeartBeatScheduler(IMessageTransmitter messageTransmitter, ApplicationProfile appProfile, EventProfile eventProfile, NetworkSettings networkSettings)
    {
        s_networkSettings = networkSettings;
        try
        {
            _messageTransmitter = messageTransmitter;
            _applicationProfile = appProfile;
            _eventProfile = eventProfile;

            StartScheduler();
        }
        catch (Exception ex)
        {
            SDKLogger.Error($"AstraTransmitterHeartbeat: An exception occurred while sending the HB. {ex?.Message}", LoggerComponentName.Plugin);
        }
    }

    private static async Task SendHeartBeatAsync()
    {
        if (_messageTransmitter == null)
        {
            SDKLogger.Error($"HeartBeatHelper: SendHeartBeatAsync. Astra SDK unavailable. Unable to send Heartbeat..", LoggerComponentName.Plugin);
            return;
        }

        if (_dateTimePersistentStore == null)
        {
            SDKLogger.Error($"HeartBeatHelper: SendHeartBeatAsync. Persistent storage unavailable. Unable to send Heartbeat..", LoggerComponentName.Plugin);
            return;
        }

        // The 24-hour check runs before the network-rule check, so a blocked network only logs at
        // debug level once a heartbeat is due.
        if (!NeedToSendHeartbeat())
        {
            SDKLogger.Debug("HeartBeatHelper: SendHeartBeatAsync. No need to send HB", LoggerComponentName.Plugin);
            return;
        }
        // Heartbeat traffic is allowed when either the HeartBeat flag or the All flag is set.
        if (!s_networkSettings.AllowedNetworkTraffic.HasFlag(NetworkTrafficRules.HeartBeat) &&
            !s_networkSettings.AllowedNetworkTraffic.HasFlag(NetworkTrafficRules.All))
        {
            SDKLogger.Debug("HeartBeatHelper: SendHeartBeatAsync. HB network traffic not allowed.", LoggerComponentName.Plugin);
            return;
        }
        try
        {
            ProxySettings proxy = new ProxySettings { Proxy = s_networkSettings.WebProxy };
            // A fresh token is requested for each send through the same proxy the send uses.
            var token = await AuthHelper.GetTokenAsync(proxy).ConfigureAwait(false);

            // The shared event profile object is mutated in place, giving each heartbeat a new UTC
            // timestamp and telemetry ID.
            _eventProfile.EventDateTime = DateTime.UtcNow.ToString(PayloadHelper.timeUtcFormat, CultureInfo.InvariantCulture);
            _eventProfile.TelemetryID = Guid.NewGuid().ToString();

            // On a false result the send time is not recorded, so the next hourly tick tries
            // again.
            if (!(await _messageTransmitter.SendHeartBeatAsync(token, _applicationProfile, _eventProfile, proxy, 1, 1)))
            {
                return;
            }

            // The time is recorded only after a successful send; this is the value
            // NeedToSendHeartbeat measures against.
            _dateTimePersistentStore.SetTimeInfo(HeartbeatSentTimeKey, DateTime.UtcNow);
        }
        catch (Exception ex)
        {
            SDKLogger.Error($"{"Failed to send HB"}: {ex?.Message}", ex, LoggerComponentName.Plugin);
        }
    }

    private static void StartScheduler()
    {
        if (_startTimer != null)
        {
            return;
        }
        // AutoReset keeps its default of true, so the timer keeps firing until the process ends.
        _startTimer = new Timer(_heartBeatInitialTriggerInterval.TotalMilliseconds) { Enabled = true };
        _startTimer.Elapsed += StartTimer_Elapsed;
        _startTimer.Start();
        SDKLogger.Info($"Started HB scheduler", LoggerComponentName.Plugin);
    }

    private static void StartTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {

        //Set interval as per the normal start interval.
        try
        {
            // Only the first tick takes this branch, switching from the five-minute start delay to
            // the hourly interval; later ticks see the values already equal.
            if (_startTimer.Interval != _heartBeatDefaultTriggerInterval.TotalMilliseconds)
            {
                _startTimer.Interval = _heartBeatDefaultTriggerInterval.TotalMilliseconds;
            }

            // The async send is run through SyncHelper.Synchronize inside the timer callback, and
            // any exception reaching this point is logged rather than thrown on the timer thread.
            SyncHelper.Synchronize(SendHeartBeatAsync());
        }
        catch (Exception ex)
        {
            SDKLogger.Error($"Failed to start HB scheduler: {ex?.Message}", LoggerComponentName.Plugin);
        }

    }

    /// <summary>
    /// Example: a last send at 10:00 followed by a tick at 09:00 the next day gives 23 hours, so
    /// this returns false; a tick at 10:00 or later returns true.
    /// </summary>
    private static bool NeedToSendHeartbeat()
    {
        return (DateTime.UtcNow - _dateTimePersistentStore.GetTimeInfo(HeartbeatSentTimeKey)) >= TimeSpan.FromHours(24);
    }
}
