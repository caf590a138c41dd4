/*
 * Tracks how long the screen stays dimmed by look-away detection and reports that time to
 * telemetry as whole minutes. All state is kept in PersistentSettings: a start timestamp, where
 * DateTime.MinValue means no interval is open, a running millisecond total, and the timestamp of
 * the last stop. StartRecording opens an interval, and StopRecording adds the elapsed time to the
 * total and closes the interval. SendToTelemetry closes any open interval, sends the total and
 * resets it. ScheduleLADevent registers the repeating scheduler event under which the periodic
 * report is raised.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.LookAwayDetection
{
    [ExcludeFromCodeCoverage]
    internal static class LADDimmedRecorder
    {
        /// <summary>
        ///     The Logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LADDimmedRecorder));

        /// <summary>
        ///     To Start recording time screen is dimmed
        /// </summary>
        public static void StartRecording()
        {
            // Recording happens only for infrared and camera sensors; any other sensor type leaves
            // the stored values untouched.
            if (PersistentSettings.InternalSensorType == SensorType.Infrared ||
                PersistentSettings.InternalSensorType == SensorType.Camera)
            {
                // A start stamp other than MinValue means an interval is already open, so a
                // repeated Start keeps the earlier start time instead of shortening the interval.
                if (PersistentSettings.LADScreenDimmedStartedTimeStamp == DateTime.MinValue)
                {
                    _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity +
                            " - LAD Dimmed data recording started");
                    PersistentSettings.LADScreenDimmedStartedTimeStamp =
                        DateTime.Now;
                }
            }
        }

        /// <summary>
        ///     To Stop recording time screen is dimmed
        /// </summary>
        public static void StopRecording()
        {
            if (PersistentSettings.InternalSensorType == SensorType.Infrared ||
                PersistentSettings.InternalSensorType == SensorType.Camera)
            {
                // With no open interval nothing is added, so calling Stop twice does not count the
                // same time twice.
                if (PersistentSettings.LADScreenDimmedStartedTimeStamp != DateTime.MinValue)
                {
                    // Adds the elapsed time to the running total: a total of 60000 ms with a start
                    // 30 s ago becomes 90000. Convert.ToInt32 rounds the double to the nearest
                    // integer and throws OverflowException if the elapsed milliseconds exceed
                    // int.MaxValue.
                    PersistentSettings.LADScreenDimmedMilliSeconds =
                        (int)PersistentSettings.LADScreenDimmedMilliSeconds + Convert.ToInt32(DateTime.Now
                            .Subtract(PersistentSettings.LADScreenDimmedStartedTimeStamp).TotalMilliseconds);
                    //reset start time
                    PersistentSettings.LADScreenDimmedStartedTimeStamp =
                        DateTime.MinValue;
                    //set the last time stamp
                    PersistentSettings.LADScreenDimmedLastTimeStamp = DateTime.Now;
                    _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - LAD Dimmed data recording stopped");
                }
            }
        }

        /// <summary>
        ///  To send data to Telemetry if Recording is stopped
        /// </summary>
        public static void SendToTelemetry()
        {
            // When the telemetry setting is off, nothing is sent or reset, and the total keeps
            // growing until a later send.
            if ((bool)Settings.Settings.LADTelemetryScreenDimmedState.Value)
            {
                // A zero total skips the send entirely, so an interval that is open at that moment
                // stays open and is counted at a later send.
                if ((int)PersistentSettings.LADScreenDimmedMilliSeconds > 0)
                {
                    // Closes any open interval so that its time is included in the report. It also
                    // sets LADScreenDimmedLastTimeStamp to now, and the report uses that value as
                    // its date key.
                    StopRecording();
                    // Minutes are truncated. For example, 150000 ms is 2.5 minutes and is sent as
                    // 2, and the leftover 30 s is lost by the reset below. A total under 60000 ms
                    // is sent as 0.
                    TelemetryNotifier.SendLADTelemetryData(
                    (int)TimeSpan.FromMilliseconds((int)PersistentSettings.LADScreenDimmedMilliSeconds).TotalMinutes);
                    _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + string.Format(" - LAD Dimmed data in milliseconds = {0} ", (int)TimeSpan.FromMilliseconds((int)PersistentSettings.LADScreenDimmedMilliSeconds).TotalMinutes));

                    //Resetting
                    PersistentSettings.LADScreenDimmedMilliSeconds = 0;
                    // Reset only after sending, because the TelemetryLADDimmedReport constructor
                    // reads LADScreenDimmedLastTimeStamp when it builds the record date.
                    PersistentSettings.LADScreenDimmedLastTimeStamp = DateTime.MinValue;
                    
                }
                else
                {
                    _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - (LAD) no minutes record to send to Telemetry");
                    
                }
            }
            else
            {
                _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - (LAD) Telemetry was disabled for LAD Dimmed data");
            }
        }

        /// <summary>
        /// Unregistering first means repeated calls leave a single LADDimmedScheduler event. The
        /// event is registered with an interval of LADTelemetryTimerInDays days and a trigger time
        /// of zero hours, minutes and seconds.
        /// </summary>
        public static void ScheduleLADevent()
        {
            //First time remove schedlued event if exist
            Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.Scheduler.UnregisterEvent(
              (int)SchedulerEventType.LADDimmedScheduler);
            TimeSpan triggerTime = new TimeSpan(0, 0, 0);
            Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.Scheduler
              .RegisterEveryNumberOfDaysEvent((int)SchedulerEventType.LADDimmedScheduler,
              (int)Settings.Settings.LADTelemetryTimerInDays.Value, triggerTime);
            _Logger.Info(Plugin<Plugin.ProximitySensor.ProximitySensor>.Instance.PluginIdentity + " - Scheduler to report LAD dimmed minutes is created");
        }
    }
}
