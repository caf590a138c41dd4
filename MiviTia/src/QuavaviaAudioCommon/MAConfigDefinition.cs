/*
 * Turns the raw byte codes in a four-byte configuration record into typed enum values, and
 * declares the enums the audio code uses for vendors, product tiers and GUI view options.
 * GetCodecVendor reads only nCodecVendor and GetGUIVersion reads only nProductType. Both are plain
 * lookups that fall back to Unknown, so an all-default record yields Unknown from each.
 */
using AlriNo;

namespace QuavaviaAudioCommon
{
    class MAConfigDefinition
    {
        /// <summary>
        /// Product-type codes run from 9 through 17 with no gaps, and GetGUIVersion maps each one
        /// to the GUIVersion whose value is the code minus 9; for example, 12 gives MA90 (3).
        /// </summary>
        internal const int PRODUCT_TYPE_TORRITIX_MA71_MV41 = 9;
        internal const int PRODUCT_TYPE_TORRITIX_MA75_MV45 = 10;
        internal const int PRODUCT_TYPE_TORRITIX_MA80_MV50 = 11;
        internal const int PRODUCT_TYPE_TORRITIX_MA90_MV60 = 12;
        internal const int PRODUCT_TYPE_TORRITIX_MA10_MV70 = 13;
        internal const int PRODUCT_TYPE_TORRITIX_MA105 = 14;
        internal const int PRODUCT_TYPE_TORRITIX_MA110 = 15;
        internal const int PRODUCT_TYPE_TORRITIX_MA120 = 16;
        internal const int PRODUCT_TYPE_TORRITIX_MA130 = 17;

        /// <summary>
        /// Any byte value can arrive in these fields, so every lookup on them must handle codes
        /// that match nothing.
        /// </summary>
        internal struct QuavaviaAudioConfigInfo
        {
            public byte nVendor;
            public byte nCodecVendor;
            public byte nQuavaviaAudioType;
            public byte nProductType;

        };

        /// <summary>
        /// Members take implicit values from 0 (Solvimex) to 15 (IXVEVO) in declaration order, so
        /// inserting or reordering a member shifts the numbers of all later ones.
        /// </summary>
        internal enum VendorTypes
        {
            Solvimex,
            Intel,
            Torritix,
            Nec,
            Briveria,
            Evritra,
            Waves,
            drateNex,
            Pelvitia,
            Alririo,
            Google,
            Facebook,
            Lorvolin,
            Pritatro,
            TCL,
            IXVEVO
        };

        internal enum HPProductType
        {
            WavesUI = 0,
            HPXUI = 1
        }

        internal enum AlririoProductType
        {
            Mainstream = 0,
            Premiume = 1,
            Predator = 2
        }

        /// <summary>
        /// Each member is a distinct single bit, so values can be combined with OR; render plus
        /// capture is 5.
        /// </summary>
        internal enum AlririoGUIOptionViewTypes
        {
            GONx = 0x00000002,
            GOCapture = 0x00000004,
            GORender = 0x00000001
        };

        internal enum PelvitiaProductType
        {
            Mainstream = 0,
            Premiume = 1,
            MainstreamNX = 2,
            PremiumeNX = 3
        };

        /// <summary>
        /// These numbers match CODECVENDOR_REALTEK and CODECVENDOR_CIRRUSLOGIC, and -1 lies outside
        /// the byte range, so Unknown can only come from the fallback branch.
        /// </summary>
        internal enum CodecVendor
        {
            Unknown = -1,
            Realtek = 1,
            CirrusLogic = 3
        };

        internal enum GUIVersion
        {
            Unknown = -1,
            MA71 = 0,
            MA75 = 1,
            MA80 = 2,
            MA90 = 3,
            MAA0 = 4,
            MAA05 = 5,
            MA110 = 6,
            MA120 = 7,
            MA130 = 8
        }

        internal const int CODECVENDOR_REALTEK = 1;
        internal const int CODECVENDOR_CIRRUSLOGIC = 3;

        /// <summary>
        /// Any code other than 1 or 3, such as 2, falls through to Unknown.
        /// </summary>
        internal static CodecVendor GetCodecVendor(QuavaviaAudioConfigInfo maConfigInfo)
        {
            CodecVendor codecVendor = CodecVendor.Unknown;
            switch (maConfigInfo.nCodecVendor)
            {
                case CODECVENDOR_REALTEK:
                    codecVendor = CodecVendor.Realtek;
                    break;
                case CODECVENDOR_CIRRUSLOGIC:
                    codecVendor = CodecVendor.CirrusLogic;
                    break;
                default:
                    codecVendor = CodecVendor.Unknown;
                    break;
            }
            return codecVendor;
        }

        /// <summary>
        /// Any code outside 9 to 17 returns Unknown, including the 0 from a default record.
        /// </summary>
        internal static GUIVersion GetGUIVersion(QuavaviaAudioConfigInfo maConfigInfo)
        {
            GUIVersion guiVersion = GUIVersion.Unknown;
            switch (maConfigInfo.nProductType)
            {
                case PRODUCT_TYPE_TORRITIX_MA71_MV41:
                    guiVersion = GUIVersion.MA71;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA75_MV45:
                    guiVersion = GUIVersion.MA75;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA80_MV50:
                    guiVersion = GUIVersion.MA80;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA90_MV60:
                    guiVersion = GUIVersion.MA90;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA10_MV70:
                    guiVersion = GUIVersion.MAA0;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA105:
                    guiVersion = GUIVersion.MAA05;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA110:
                    guiVersion = GUIVersion.MA110;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA120:
                    guiVersion = GUIVersion.MA120;
                    break;
                case PRODUCT_TYPE_TORRITIX_MA130:
                    guiVersion = GUIVersion.MA130;
                    break;
                default:
                    guiVersion = GUIVersion.Unknown;
                    break;
            }

            return guiVersion;
        }
    }
}
