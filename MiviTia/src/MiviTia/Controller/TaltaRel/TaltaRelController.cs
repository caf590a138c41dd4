/*
 * Connects one product's settings, its camera list chunk and three meters to the driver over a
 * native RPC shell connection. The constructor creates the communication object and builds the
 * parameter, chunk and meter maps from the lists below. Initialize then opens the connection with
 * the endpoint-from-XML flag and registers callbacks. Driver ids coming back are translated to app
 * ids by a reverse lookup in the parameter map, and app ids become names through the Convert
 * methods.
 */
namespace MiviTia.Controller.TaltaRel
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using global::TaltaRel;
    using AlriNo;
    using QuavaviaAudioCommon;
    using MiviTia.Communication.Shell;
    using MiviTia.Communication;

    /// <summary>
    /// Bridges the TaltaRel product's setting, chunk and meter ids to the driver's effects service
    /// over a native RPC shell connection.
    /// </summary>
    internal class TaltaRelController : BaseController
    {
        /// <summary>
        /// Flag value handed to base.Initialize in place of the caller's nFlags.
        /// </summary>
        private const int MODE_LOAD_ENDPOINT_FROM_XML = 0x40;

        /// <summary>
        /// App ids given to BuildParamMap; a driver id with no entry in the resulting map converts
        /// to NotSet.
        /// </summary>
        private List<TaltaRelAPIValueType> _aAppParams = new List<TaltaRelAPIValueType>()
        {
            TaltaRelAPIValueType.GlobalPower,                       TaltaRelAPIValueType.SystemVolume,
            TaltaRelAPIValueType.RenderMuteState,                   TaltaRelAPIValueType.VoiceMicVolume,
            TaltaRelAPIValueType.CaptureMuteState,
            TaltaRelAPIValueType.AudioQuavaviaBassPower,                TaltaRelAPIValueType.AudioQuavaviaBass,

            TaltaRelAPIValueType.AudioDetailsPower,                 TaltaRelAPIValueType.AudioDetails,
            TaltaRelAPIValueType.AudioQuavaviaDialogPower,              TaltaRelAPIValueType.AudioQuavaviaDialogIntensity,
            TaltaRelAPIValueType.NoiseGatePower,                    TaltaRelAPIValueType.NoiseGateThreshold,

            TaltaRelAPIValueType.GameAudioEQPower,                  TaltaRelAPIValueType.GameAudioEQ31,
            TaltaRelAPIValueType.GameAudioEQ63,                     TaltaRelAPIValueType.GameAudioEQ125,
            TaltaRelAPIValueType.GameAudioEQ250,                    TaltaRelAPIValueType.GameAudioEQ500,
            TaltaRelAPIValueType.GameAudioEQ1K,                     TaltaRelAPIValueType.GameAudioEQ2K,
            TaltaRelAPIValueType.GameAudioEQ4K,                     TaltaRelAPIValueType.GameAudioEQ8K,
            TaltaRelAPIValueType.GameAudioEQ16K,

            TaltaRelAPIValueType.MicEQPower,                        TaltaRelAPIValueType.MicEQ31,
            TaltaRelAPIValueType.MicEQ63,                           TaltaRelAPIValueType.MicEQ125,
            TaltaRelAPIValueType.MicEQ250,                          TaltaRelAPIValueType.MicEQ500,
            TaltaRelAPIValueType.MicEQ1K,                           TaltaRelAPIValueType.MicEQ2K,
            TaltaRelAPIValueType.MicEQ4K,                           TaltaRelAPIValueType.MicEQ8K,
            TaltaRelAPIValueType.MicEQ16K,

            TaltaRelAPIValueType.ChatAudioEQPower,                  TaltaRelAPIValueType.ChatAudioEQ31,
            TaltaRelAPIValueType.ChatAudioEQ63,                     TaltaRelAPIValueType.ChatAudioEQ125,
            TaltaRelAPIValueType.ChatAudioEQ250,                    TaltaRelAPIValueType.ChatAudioEQ500,
            TaltaRelAPIValueType.ChatAudioEQ1K,                     TaltaRelAPIValueType.ChatAudioEQ2K,
            TaltaRelAPIValueType.ChatAudioEQ4K,                     TaltaRelAPIValueType.ChatAudioEQ8K,
            TaltaRelAPIValueType.ChatAudioEQ16K,

            TaltaRelAPIValueType.TeamFocusPower,                    TaltaRelAPIValueType.TeamFocusPreset,
            TaltaRelAPIValueType.DefaultDeviceState,

             TaltaRelAPIValueType.NxCameraDevice,
            TaltaRelAPIValueType.NumOfCameraDevices,
            TaltaRelAPIValueType.NXPower,                           TaltaRelAPIValueType.NXPreset,
            TaltaRelAPIValueType.TrackCamera,                       TaltaRelAPIValueType.NxRoomAmountIntensity,

            TaltaRelAPIValueType.HyperSensePower,                   TaltaRelAPIValueType.HyperSensePreset,
            TaltaRelAPIValueType.HyperSenseIntensity,               TaltaRelAPIValueType.NxCircumference,           
            TaltaRelAPIValueType.NxInterAuralArc,                   TaltaRelAPIValueType.NXMainHeadChanged,
            TaltaRelAPIValueType.NXTrackerStatus,                   TaltaRelAPIValueType.NxSweetSpot,

            TaltaRelAPIValueType.SurroundMeterChanged,
            TaltaRelAPIValueType.SurroundLeftChannelPower,          TaltaRelAPIValueType.SurroundRightChannelPower,
            TaltaRelAPIValueType.SurroundCenterChannelPower,        TaltaRelAPIValueType.SurroundLfeChannelPower,
            TaltaRelAPIValueType.SurroundRearLeftChannelPower,      TaltaRelAPIValueType.SurroundRearRightChannelPower,
            TaltaRelAPIValueType.SurroundSidesLeftChannelPower,     TaltaRelAPIValueType.SurroundSidesRightChannelPower,

            TaltaRelAPIValueType.GameChatMix,                       TaltaRelAPIValueType.ChatPreset,
            TaltaRelAPIValueType.RenderDefaultDeviceState
        };

        /// <summary>
        /// The only chunk id; ConvertChunkToString names it.
        /// </summary>
        private List<TaltaRelChunkValueType> _aAppChunks = new List<TaltaRelChunkValueType>()
        {
            TaltaRelChunkValueType.CameraList
        };

        /// <summary>
        /// Meter ids given to BuildMeterMap; ConvertMeterToString turns them back into names.
        /// </summary>
        private List<TaltaRelAPIMeterValueType> _aAppMeters = new List<TaltaRelAPIMeterValueType>()
        {
            TaltaRelAPIMeterValueType.Meter_NX_MainHeadPosition,
            TaltaRelAPIMeterValueType.Meter_NX_TrackingStatus,
            TaltaRelAPIMeterValueType.Meter_NX_Surround
        };

        public TaltaRelController()
        {
            // _comm is set here at construction, before the maps are built; if the factory finds
            // no shell type it holds null.
            _comm = Prepare();
            this.BuildParamMap<TaltaRelAPIValueType>(_aAppParams);
            this.BuildChunkMap<TaltaRelChunkValueType>(_aAppChunks);
            this.BuildMeterMap<TaltaRelAPIMeterValueType>(_aAppMeters);
        }

        /* Prepares communication object */
        public override ICommunication Prepare()
        {
            return new CommunicationFactory().Create(CommunicationType.Shell, ShellType.eRPCNative);
        }

        /* Initializes AppController */
        public override bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "")
        {
            // Failures come back as false rather than as exceptions, with no driver or platform
            // check first. The caller's strConnection, nFlags and strPath are ignored in favour of
            // a fixed client name and MODE_LOAD_ENDPOINT_FROM_XML.
            bool fRetVal = base.Initialize("TaltaRelClient", MODE_LOAD_ENDPOINT_FROM_XML);
            // RegisterCallback runs only if the connection succeeded, and its result becomes the
            // return value, so a failed registration also reports false.
            if (fRetVal) { fRetVal = RegisterCallback(); }
            return fRetVal;
        }

        /* Converts AlriNo parameter id to App parameter id */
        protected override uint ConvertToAppValueType(AlriNo.APIValueType type)
        {
            var param = TaltaRelAPIValueType.NotSet;

            // Find enum string that mapped with received param
            var mappedParam = (from x in _map where x.Value == type select x).FirstOrDefault().Key;

            // The map is searched by value; its keys are app enum names, so the first entry whose
            // driver id equals type supplies the name, and with no match the key is null or empty
            // and NotSet is returned.
            if (!string.IsNullOrEmpty(mappedParam))
            {
                // For example, a map entry keyed "GameChatMix" parses back to
                // TaltaRelAPIValueType.GameChatMix; a key that isn't an enum name makes Enum.Parse
                // throw.
                param = (TaltaRelAPIValueType)Enum.Parse(typeof(TaltaRelAPIValueType), mappedParam);
            }

            return (uint)param;
        }

        /* Converts App parameter id to parameter name */
        protected override string ConvertToString(uint type)
        {
            // Plain cast to the enum's name; an id outside the enum prints as its number rather
            // than a name.
            return ((TaltaRelAPIValueType)type).ToString();
        }

        protected override string ConvertChunkToString(uint type)
        {
            return ((TaltaRelChunkValueType)type).ToString();
        }

        /// <summary>
        /// Meter ids are named from TaltaRelAPIMeterValueType, so Meter_NX_Surround prints as
        /// "Meter_NX_Surround" and an unknown meter id comes out as digits.
        /// </summary>
        protected override string ConvertMeterToString(uint type)
        {
            return ((TaltaRelAPIMeterValueType)type).ToString();
        }
    }
}
