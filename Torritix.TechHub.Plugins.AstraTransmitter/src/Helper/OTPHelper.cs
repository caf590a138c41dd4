/*
 * Sends a one-time ping once per collector version, remembered by storing "OTP-" plus the
 * CollectingVersion in a persistent store. StartOTPScheduler reads that stored value and starts
 * the timer only when it differs from the current version's marker. The timer first fires after
 * three minutes and hourly after that. Each tick calls SendOTPAsync, which re-checks its
 * prerequisites, whether a ping is still needed and whether Telemetry traffic is allowed, then
 * sends and saves the new marker on success. The timer keeps ticking after a successful send, and
 * later ticks return early once NeedToSendOTP is false.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using Torritix.Astra.Sdk.Transmitter.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Plugins.Helper.Utility;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Timers;

namespace Torritix.TechHub.Plugins.Helper;

internal static class OTPHelper
{
    private static readonly TimeSpan _otpDefaultTriggerInterval = TimeSpan.FromHours(1);
    /// <summary>
    /// Delay before the first ping attempt after the scheduler starts.
    /// </summary>
    private static readonly TimeSpan _otpInitialTriggerInterval = TimeSpan.FromMinutes(3);
    private static Timer? _startTimer;
    private static ApplicationProfile? _applicationProfile;
    private static EventProfile? _eventProfile;
    private static IMessageTransmitter? _messageTransmitter;
    private static DataPersistentStore? _dataPersistentStore;
    /// <summary>
    /// Persistent key whose value is "OTP-" followed by the collector version the ping was last
    /// sent for.
    /// </summary>
    private const string OTPSentKey = "LastOTPSentVersion";
    private const string OTPSent = "OTP";
    private const string UnableToSendOTP = "Unable to send OTP.";

    /// <summary>
    /// Replaced on every StartOTPScheduler call, even when no timer is started.
    /// </summary>
    private static NetworkSettings s_networkSettings;


    /// <summary>
    /// Must be set before StartOTPScheduler, which reads the store directly; a null store throws
    /// there, the catch logs the error and no timer is started.
    /// </summary>
    internal static DataPersistentStore PersistentStore { set => _dataPersistentStore = value; }

    public static void StartOTPScheduler(IMessageTransmitter messageTransmitter, ApplicationProfile appProfile, EventProfile eventProfile, NetworkSettings networkSettings)
    {

        s_networkSettings = networkSettings;
        try
        {
            _messageTransmitter = messageTransmitter;
            _applicationProfile = appProfile;
            _eventProfile = eventProfile;

            // Example: with CollectingVersion "2.1", a stored "OTP-2.1" means the ping was already
            // sent and no scheduler starts, while a stored "OTP-2.0" or a missing value starts it.
            string lastOtpSentCollectorVersion = _dataPersistentStore.GetData(OTPSentKey);
            if (lastOtpSentCollectorVersion != "OTP-" + _eventProfile.CollectingVersion)
            {
                SDKLogger.Info("StartOTPScheduler. Otp last sent collector version: " + lastOtpSentCollectorVersion, default);
                StartScheduler();
            }
            //Otherwise do nothing.
        }
        catch (Exception ex)
        {
            SDKLogger.Error($"{nameof(OTPHelper)}: {nameof(StartOTPScheduler)}. An exception occurred while sending the OTP. {ex?.Message}", LoggerComponentName.Plugin);
        }
    }

    private static void StartScheduler()
    {
        if (_startTimer != null)
        {
            return;
        }
        // AutoReset keeps its default of true, so ticks continue hourly until the process ends.
        _startTimer = new Timer(_otpInitialTriggerInterval.TotalMilliseconds) { Enabled = true };
        _startTimer.Elapsed += StartTimer_Elapsed;
        _startTimer.Start();
        SDKLogger.Info($"Started OTP scheduler", LoggerComponentName.Plugin);
    }

    private static void StartTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {

        //Set interval as per the normal start interval.
        try
        {
            // Only the first tick changes the interval, moving from the three-minute start delay
            // to hourly.
            if (_startTimer.Interval != _otpDefaultTriggerInterval.TotalMilliseconds)
            {
                _startTimer.Interval = _otpDefaultTriggerInterval.TotalMilliseconds;
            }

            // The async send is run through SyncHelper.Synchronize, and exceptions reaching this
            // callback are logged instead of escaping the timer thread.
            SyncHelper.Synchronize(SendOTPAsync());
        }
        catch (Exception ex)
        {
            SDKLogger.Error($"Failed to start OTP scheduler: {ex?.Message}", LoggerComponentName.Plugin);
        }

    }

    private static async Task SendOTPAsync()
    {
        if (_messageTransmitter == null)
        {
            SDKLogger.Error($"OTPHelper: SendOTPAsync. Astra SDK unavailable. Unable to send OTP.", LoggerComponentName.Plugin);
            return;
        }

        if (_dataPersistentStore == null)
        {
            SDKLogger.Error($"OTPHelper: SendOTPAsync. Persistent storage unavailable. Unable to send OTP.", LoggerComponentName.Plugin);
            return;
        }

        // This re-check lets the hourly ticks after a successful send return without contacting
        // the service.
        if (!NeedToSendOTP())
        {
            SDKLogger.Debug("OTPHelper: SendOTPAsync. No need to send OTP", LoggerComponentName.Plugin);
            return;
        }

        // The ping counts as telemetry, so it needs the Telemetry flag or All, unlike the
        // heartbeat, which needs the HeartBeat flag.
        if (!s_networkSettings.AllowedNetworkTraffic.HasFlag(NetworkTrafficRules.Telemetry) &&
            !s_networkSettings.AllowedNetworkTraffic.HasFlag(NetworkTrafficRules.All))
        {
            SDKLogger.Debug("OTPHelper: SendOTPAsync. OTP network traffic not allowed.", LoggerComponentName.Plugin);
            return;
        }

        try
        {
            ProxySettings proxy = new ProxySettings { Proxy = s_networkSettings.WebProxy };
            var token = await AuthHelper.GetTokenAsync(proxy);

            // Stamps the shared event profile in place with a new UTC time and telemetry ID for
            // this attempt.
            _eventProfile.EventDateTime = DateTime.UtcNow.ToString(PayloadHelper.timeUtcFormat, CultureInfo.InvariantCulture);
            _eventProfile.TelemetryID = Guid.NewGuid().ToString();

            // The version marker is saved only when the send reports success; on false nothing is
            // stored and the next hourly tick retries.
            if ((await _messageTransmitter.SendOneTimePingAsync(token, _applicationProfile, _eventProfile, proxy, 2, 1)))
            {
                string newOtpSentValue = "OTP-" + _eventProfile.CollectingVersion;   //So that the next time when OTP happens value can be checked against the latest collector version
                _dataPersistentStore.UpdateData(OTPSentKey, newOtpSentValue);
                SDKLogger.Info("SendOTPAsync. Otp sent collector version updated: " + newOtpSentValue, default);
            }

        }
        catch (Exception ex)
        {
            SDKLogger.Error($"{nameof(OTPHelper)}: {nameof(SendOTPAsync)}. Unable to send OTP. {ex?.Message}", LoggerComponentName.Plugin);
        }
    }

    private static bool NeedToSendOTP()
    {
        string lastOtpSentCollectorVersion = _dataPersistentStore.GetData(OTPSentKey);
        // A null, empty or whitespace stored value means never sent. Otherwise a ping is needed
        // unless the stored value contains the current marker; for example, a stored "OTP-3.0"
        // with version "3.1" returns true.
        return (string.IsNullOrWhiteSpace(lastOtpSentCollectorVersion)) || (!lastOtpSentCollectorVersion.Contains("OTP-" + _eventProfile.CollectingVersion)) ? true : false;
    }
}
