/*
 * Sends plugin reports to the telemetry service. Each method builds a report object, hands it to
 * the ITelemetry component obtained from the plugin's CommandRouter, and logs the outcome. Each
 * report type converts to a ComplexEvent through its implicit operator, producing a tag plus
 * key/value pairs. A false result from Send and any exception are both only logged, so callers get
 * no indication of failure.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Notifications.TelemetryNotifications
{
    /// <summary>
    ///     Telemetry Notification's class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TelemetryNotifier
    {
        /// <summary>
        ///     The Logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(TelemetryNotifier));

        /// <summary>
        ///     Throws specified WAL event to service.
        /// </summary>
        /// <param name="eventCount">
        ///     The WAL event count.
        /// </param>
        public static void SendWALTelemetryData(uint eventCount)
        {
            try
            {
                // TelemetryReportGeneratedEvent converts to the tag "PresenceDetection-WAL" with a
                // single NumberOfTimes pair holding the count.
                if (Plugin<ProximitySensor>.Instance.CommandRouter.Get<ITelemetry>()
                    .Send(new TelemetryReportGeneratedEvent(eventCount)))
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity +
                                 " - Sent telemetry data for WAL event.");
                }
                else
                {
                    _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity +
                                  " - Telemetry data for WAL event is not sent.");
                }
            }
            catch (System.Exception ex)
            {
                // This also covers failures in looking up ITelemetry through the CommandRouter,
                // not only failures in Send.
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity +
                              " - Exception occurred while sending telemetry" +
                              " data when WAL event occurs.", ex);
            }
        }


        /// <summary>
        ///     Throws specified LAD baseline data to service.
        /// </summary>
        /// <param name="eventCount">
        ///     The LAD DIMMED MINUTES.
        /// </param>
        public static void SendLADTelemetryData(int eventCount)
        {
            try
            {
                // The TelemetryLADDimmedReport constructor reads LADScreenDimmedLastTimeStamp and
                // formats it as yyyy-MM-dd, which becomes the key of the single pair; the minutes
                // are the value. If that stamp is still DateTime.MinValue, the key is 0001-01-01.
                if (Plugin<ProximitySensor>.Instance.CommandRouter.Get<ITelemetry>()
                    .Send(new TelemetryLADDimmedReport(eventCount)))
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity +
                                 " - Sent telemetry data for LAD Dimmed minutes.");
                }
                else
                {
                    _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity +
                                  " - Telemetry data for LAD Dimmed minutes is not sent.");
                }
            }
            catch (System.Exception ex)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity +
                              " - Exception occurred while sending telemetry" +
                              " data when LAD Dimmed minutes.", ex);
            }
        }
        /// <summary>
        ///     Throws specified WAM event to service.
        /// </summary>
        /// <param name="voipProvider">
        ///     The voip provider.
        /// </param>
        /// <param name="eventCount">
        ///     The WAM event count.
        /// </param>
        public static void SendWAMTelemetryData(string voipProvider, int eventCount)
        {
            try
            {
                // TelemetryWAMReport sends NumberOfTimes and VOIP pairs under the tag
                // "PresenceDetection-WAM", passing the provider string through unchanged.
                if (Plugin<ProximitySensor>.Instance.CommandRouter.Get<ITelemetry>()
                    .Send(new TelemetryWAMReport(voipProvider, eventCount)))
                {
                    _Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity +
                                 " - Sent telemetry data for WAM event.");
                }
                else
                {
                    _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity +
                                  " - Telemetry data for WAM event is not sent.");
                }
            }
            catch (System.Exception ex)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity +
                              " - Exception occurred while sending telemetry" +
                              " data when WAM event occurs.", ex);
            }
        }
    }
}
