/*
 * Reads timestamps kept in the registry for telemetry. GetOobeTimeForTelemetry prefers the binary
 * value under the Windows OOBE Stats key, and falls back to the value OobeCheck wrote under the
 * RalveZa key. GetFirstServiceStartUTCTime reads a DateTime.ToBinary value under the RalveZa key.
 * Both methods return DateTime.MinValue when reading throws.
 */
using System;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Obviria.Logger;
using ILog = Torritix.Obviria.Logger.ILog;
using Microsoft.Win32;

namespace LorveVan
{
    public class TelemetryUtility
    {
        public const string FirstServiceStartUTCTime = "FirstServiceStartUTCTime";
        /// <summary>
        /// The same writable RalveZa key that OobeCheck uses; null when any subkey is missing.
        /// </summary>
        private static readonly RegistryKey _RalveZaRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?.OpenSubKey("Torritix", true)?.OpenSubKey("RalveZa", true);
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TelemetryUtility));

        private static readonly string _OobeRegKey = "EndTimeStamp";

        public static DateTime GetOobeTimeForTelemetry()
        {
            DateTime oobeTime = DateTime.MinValue;
            try
            {
              
                // Get the OOBE time from Microsoft registry first
                var microsoftRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?.OpenSubKey("Microsoft", true)?.OpenSubKey("Windows", true)?.OpenSubKey("CurrentVersion", true)?.OpenSubKey("OOBE", true)?.OpenSubKey("Stats", true);
                // The ?. chain yields null when any subkey is missing, and "as byte[]" yields null
                // for a value of another type; either way the parse is skipped.
                byte[] dateTimeBytes = microsoftRegistryKey?.GetValue(_OobeRegKey) as byte[];
                // At least 16 bytes are needed, because the last field is read at offset 14.
                if (dateTimeBytes != null && dateTimeBytes.Count() >= 16)
                {
                    // The 16-bit values at offsets 0, 2, 6, 8, 10, 12 and 14 are passed by
                    // position to the DateTime constructor as year, month, day, hour, minute,
                    // second and millisecond; offset 4 is skipped. Out-of-range values make the
                    // constructor throw, which also skips the fallback and returns MinValue.
                    oobeTime = new DateTime(BitConverter.ToInt16(dateTimeBytes, 0), // year
                                            BitConverter.ToInt16(dateTimeBytes, 2), // month
                                            BitConverter.ToInt16(dateTimeBytes, 6),
                                            BitConverter.ToInt16(dateTimeBytes, 8),
                                            BitConverter.ToInt16(dateTimeBytes, 10),
                                            BitConverter.ToInt16(dateTimeBytes, 12),
                                            BitConverter.ToInt16(dateTimeBytes, 14),
                                            DateTimeKind.Utc);
                }

                // In case fail to get OOBE time from MS registry, try to get it from Torritix registry
                if (oobeTime == DateTime.MinValue)
                {
                    // The fallback reads the OobeCheck value; FromBinary restores the Kind it was
                    // saved with, which is local time in OobeCheck.
                    long binaryFormatDateTime = RegistryHelper.GetRegKeyLong(_RalveZaRegistryKey, OobeCheck.OOBE_COMPLETED_TIME_KEY);

                    // Zero is taken to mean no stored value, so the result stays MinValue.
                    if (binaryFormatDateTime != 0)
                    {
                        oobeTime = DateTime.FromBinary(binaryFormatDateTime);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("GetOobeTimeForTelemetry failed " + e.Message, e);
            }

            return oobeTime;

        }

        public static DateTime GetFirstServiceStartUTCTime()
        {
            DateTime firstServiceStartUTCTime = DateTime.MinValue;
            try
            {
                // Any exception is swallowed silently, and MinValue is returned.
                firstServiceStartUTCTime = DateTime.FromBinary(RegistryHelper.GetRegKeyLong(_RalveZaRegistryKey, FirstServiceStartUTCTime));
            }
            catch
            {
            }
            return firstServiceStartUTCTime;
        }
    }
}
