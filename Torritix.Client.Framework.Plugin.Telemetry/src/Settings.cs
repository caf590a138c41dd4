/*
 * Defines the telemetry on/off setting, which defaults to false and carries metadata allowing only
 * "True" and "False", and lets callers change its lock flag while keeping the rest of that
 * metadata.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    sealed class Settings : Config<Settings>
    {
        #region Configuration Values

        public static ConfigItem<bool> State { get { return Get(false, TelemetryStateMetadata()); } }

        private static ConfigMetadata TelemetryStateMetadata()
        {
            var supportedValues = new[]
            {
                "True",
                "False"
            };

            return new SettingsMetadata(
                description: "State of Telemetry",
                supportedValues: supportedValues
                );
        }

        /// <summary>
        /// To lock the data.
        /// </summary>
        /// <param name="isLocked"></param>
        internal static void LockState(bool isLocked)
        {
            // The cast relies on State carrying the SettingsMetadata built by
            // TelemetryStateMetadata.
            var metaData = (SettingsMetadata)State.Metadata;

            // The new metadata copies every field except isLocked, so locking never alters the
            // description, the supported values or the other flags.
            var newMeta = new SettingsMetadata(
                description: metaData.Description,
                supportedValues: metaData.SupportedValues,
                isReadOnly: metaData.IsReadOnly,
                isInternal: metaData.IsInternal,
                isLocked: isLocked
            );

            State.Metadata = newMeta;
        }
        #endregion
    }
}
