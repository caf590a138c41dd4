using Torritix.Enterprise.Client.Framework.BiosIntf;
using System;
using System.Linq;
using System.Text;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.SmbiosTableParsers
{
    using Contract = Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

    /// <summary>
    /// Parses the values from the BIOS buffers into the API objects.
    /// </summary>
    internal static class KeyboardIlluminationParser
    {
        /// <summary>
        /// These indexes point into the four-byte array from BitConverter.GetBytes, where byte 0 is
        /// least significant. Supported modes fill bytes 0 and 1, so byte 1 is not free for another
        /// field.
        /// </summary>
        private const int INDEX_SUPPOTED_MODES          = 0;        // Index of first CBRes2 value inside EXTENDED_TOKENS struct
        private const int INDEX_ILLUMINATION_TYPE       = 3;        // Index of first CBRes2 value inside EXTENDED_TOKENS struct

        private const int INDEX_SUPPORTED_TRIGGERS      = 0;        // Index of first CBRes3 value in EXTENDED_TOKENS struct
        private const int INDEX_SUPPORTED_TIMEOUT_UNITS = 1;        // Index of first CBRes3 value in EXTENDED_TOKENS struct
        private const int INDEX_LIGHT_LEVELS            = 2;        // Index of first CBRes3 value in EXTENDED_TOKENS struct

        private const int INDEX_MAX_SECS                = 0;        // Index of first CBRes4 value in EXTENDED_TOKENS struct
        private const int INDEX_MAX_MINS                = 1;        // Index of first CBRes4 value in EXTENDED_TOKENS struct
        private const int INDEX_MAX_HOURS               = 2;        // Index of first CBRes4 value in EXTENDED_TOKENS struct
        private const int INDEX_MAX_DAYS                = 3;        // Index of first CBRes4 value in EXTENDED_TOKENS struct

        private const int INDEX_CURRENT_MODE            = 0;        // Index of CBRes2 value inside EXTENDED_TOKENS struct
        private const int INDEX_ACTIVE_TRIGGERS         = 2;        // Index of CBRes2 value inside EXTENDED_TOKENS struct
        private const int INDEX_TIMEOUT                 = 3;        // Index of CBRes2 value inside EXTENDED_TOKENS struct

        private const int INDEX_CURRENT_ALS_THRESHOLD   = 0;        // Index of CBRes3 value inside EXTENDED_TOKENS struct
        private const int INDEX_CURRENT_ALS_READING     = 1;        // Index of CBRes3 value inside EXTENDED_TOKENS struct
        private const int INDEX_LIGHTLEVEL              = 2;        // Index of CBRes3 value inside EXTENDED_TOKENS struct

        /// <summary>
        /// Parse the buffer retrieve from BIOS into the API object.
        /// </summary>
        /// <param name="dst">Structure to parse the values into.</param>
        /// <param name="biosData">Data retrieved from the BIOS.</param>
        public static void Parse(this Contract.KeyboardIlluminationFeatureInformation dst, MarshalBiosData biosData)
        {
            dst.RawBufferData = Bios.ByteMapper.StructToBytes(biosData);

            dst.Error = (Contract.ErrorEnum)biosData.tokenData.cbRes1;

            // Capabilities are decoded only on Success. On any other status, these properties keep
            // whatever values they already had.
            if (dst.Error == Contract.ErrorEnum.Success)
            {
                byte[] CBRes2 = BitConverter.GetBytes(biosData.tokenData.cbRes2);

                dst.Modes = (Contract.KeyboardIlluminationModes)BitConverter.ToUInt16(CBRes2, 0);

                // Values above 2 map to Undefined, so IlluminationType never holds an unlisted
                // number.
                if (CBRes2[INDEX_ILLUMINATION_TYPE] > 2)
                    dst.IlluminationType = Contract.KeyboardIlluminationType.Undefined;
                else
                    dst.IlluminationType = (Contract.KeyboardIlluminationType)CBRes2[INDEX_ILLUMINATION_TYPE];

                byte[] CBRes3 = BitConverter.GetBytes(biosData.tokenData.cbRes3);
                // Triggers, timeout units and level count are cast as they are, with no range
                // check.
                dst.Triggers = (Contract.KeyboardIlluminationTriggers)CBRes3[INDEX_SUPPORTED_TRIGGERS];
                dst.TimeoutUnits = (Contract.KeyboardIlluminationTimeoutUnits)CBRes3[INDEX_SUPPORTED_TIMEOUT_UNITS];
                dst.Levels = CBRes3[INDEX_LIGHT_LEVELS];

                byte[] CBRes4 = BitConverter.GetBytes(biosData.tokenData.cbRes4);
                dst.MaximumSeconds = CBRes4[INDEX_MAX_SECS];
                dst.MaximumMinutes = CBRes4[INDEX_MAX_MINS];
                dst.MaximumHours  = CBRes4[INDEX_MAX_HOURS];
                dst.MaximumDays =  CBRes4[INDEX_MAX_DAYS];
            }
        }

        /// <summary>
        /// Parse the buffer retrieve from BIOS into the API object.
        /// </summary>
        /// <param name="dst">Structure to parse the values into.</param>
        /// <param name="biosData">Data retrieved from the BIOS.</param>
        public static void Parse(this Contract.KeyboardIlluminationCurrentState dst, MarshalBiosData biosData)
        {
            dst.RawBufferData = Bios.ByteMapper.StructToBytes(biosData);

            dst.Error = (Contract.ErrorEnum)biosData.tokenData.cbRes1;

            if (dst.Error == Contract.ErrorEnum.Success)
            {
                byte[] CBRes2 = BitConverter.GetBytes(biosData.tokenData.cbRes2);
                // Mode spans bytes 0 and 1, triggers are in byte 2, and the timeout is in byte 3.
                dst.Mode = (Contract.KeyboardIlluminationModes)BitConverter.ToUInt16(CBRes2, 0);
                dst.Triggers = (Contract.KeyboardIlluminationTriggers)CBRes2[INDEX_ACTIVE_TRIGGERS];

                // The timeout byte packs a value (0-63) in its low six bits and the unit in its
                // top two. The unit is not shifted down, so its enum values must be 0x00, 0x40,
                // 0x80 or 0xC0. Example: 0x8A gives value 10, unit 0x80.
                byte timeoutValueMask = 0x3F;
                dst.TimeoutValue = CBRes2[INDEX_TIMEOUT] & timeoutValueMask;
                byte timeoutUnitMask = 0xC0;
                dst.TimeoutUnit = (Contract.KeyboardIlluminationCurrentModeUnits)(CBRes2[INDEX_TIMEOUT] & timeoutUnitMask);

                // ALS threshold, ALS reading and light level are single bytes, copied without
                // scaling.
                byte[] CBRes3 = BitConverter.GetBytes(biosData.tokenData.cbRes3);
                dst.AlsThreshold = CBRes3[INDEX_CURRENT_ALS_THRESHOLD];
                dst.AlsReading = CBRes3[INDEX_CURRENT_ALS_READING];
                dst.LightLevel = CBRes3[INDEX_LIGHTLEVEL];
            }
        }
    }
}
