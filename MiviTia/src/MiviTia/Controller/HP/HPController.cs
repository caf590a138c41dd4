/*
 * Connects one product's setting ids to the driver over a native RPC shell connection. The
 * constructor turns the id list into the base class's map. Initialize must then succeed before
 * settings flow: it checks the driver service, opens the connection under a fixed client name and
 * registers callbacks. Driver ids coming back are turned into app ids by a reverse lookup in that
 * map, and app ids become names for the base class.
 */
namespace MiviTia.Controller.HP
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using HPCommon;
    using AlriNo;
    using QuavaviaAudioCommon;
    using MiviTia.Communication.Shell;
    using MiviTia.Communication;

    /// <summary>
    /// Maps the IXVEVO product's setting ids to the driver's. There are no chunk or meter lists,
    /// so only parameters are mapped.
    /// </summary>
    internal class HPController : BaseController
    {
        /// <summary>
        /// App-side ids handed to BuildParamMap; a driver id with no entry in the resulting map
        /// converts to NotSet in ConvertToAppValueType.
        /// </summary>
        private List<HPAPIValueType> _aAppParams = new List<HPAPIValueType>()
        {
            HPAPIValueType.AudioPower,                              HPAPIValueType.AudioQuavaviaBass,
            HPAPIValueType.AudioDetails,                            HPAPIValueType.AudioWidth,
            HPAPIValueType.AudioRevive,

            HPAPIValueType.AudioEQ31,                               HPAPIValueType.AudioEQ63,
            HPAPIValueType.AudioEQ125,                              HPAPIValueType.AudioEQ250,
            HPAPIValueType.AudioEQ500,                              HPAPIValueType.AudioEQ1K,
            HPAPIValueType.AudioEQ2K,                               HPAPIValueType.AudioEQ4K,
            HPAPIValueType.AudioEQ8K,                               HPAPIValueType.AudioEQ16K,

            HPAPIValueType.AudioResetPreset,                        HPAPIValueType.DefaultDeviceState,
            HPAPIValueType.CurrentSoundMode,                        HPAPIValueType.CurrentSoundModeChanged,
            HPAPIValueType.IsAudioWidthCanBeEnabled,                HPAPIValueType.NXPower,
            HPAPIValueType.CurrentSpatialAudioSoundMode,            HPAPIValueType.ProductType,
            HPAPIValueType.GlobalRemoveMyBackgroundNoise,           HPAPIValueType.GlobalRemoveOthersBackgroundNoise,
            HPAPIValueType.CurrentCaptureSoundMode,                 HPAPIValueType.IsSpatialAudioFeatureSupported,
            HPAPIValueType.IsCaptureFeatureSupported
        };

        public HPController()
        {
            this.BuildParamMap<HPAPIValueType>(_aAppParams);
        }

        /* Prepares communication object */
        public override ICommunication Prepare()
        {
            // The factory resolves MiviTia.Communication.Shell.ShellCommunication by name and
            // passes eRPCNative to its constructor; if that type can't be found it returns null
            // rather than throwing.
            ShellType shellType = ShellType.eRPCNative;
            return new CommunicationFactory().Create(CommunicationType.Shell, shellType);
        }

        /* Initializes AppController */
        public override bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "")
        {
            // The driver check runs before any connection attempt, so a missing driver is reported
            // as DriverNotInstalled rather than as an RPC failure.
            if (!IsWavesSystemServiceInstalled())
            {
                throw new QuavaviaAudioException("Sonavi audio driver is not installed", QuavaviaAudioErrorCode.DriverNotInstalled);
            }

            // Unlike the TaltaRel controller, failures throw instead of returning false. The
            // caller's arguments are ignored.
            if (!base.Initialize("HPClient", 0))
            {
                throw new QuavaviaAudioException("Failed to create RPC connection", QuavaviaAudioErrorCode.RPCFailure);
            }

            // Callbacks are registered only once the connection is up, and true is returned
            // whatever RegisterCallback reports.
            RegisterCallback();
            return true;
        }

        /* Converts AlriNo parameter id to App parameter id */
        protected override uint ConvertToAppValueType(AlriNo.APIValueType type)
        {
            var param = HPAPIValueType.NotSet;

            // Find enum string that mapped with received param
            var mappedParam = (from x in _map where x.Value == type select x).FirstOrDefault().Key;

            // The map is searched by value: its keys are app enum names, so the first entry whose
            // driver id equals type supplies the name; with no match the key is null or empty and
            // NotSet is returned.
            if (!string.IsNullOrEmpty(mappedParam))
            {
                // For example, an entry keyed "AudioWidth" parses back to
                // HPAPIValueType.AudioWidth.
                param = (HPAPIValueType)Enum.Parse(typeof(HPAPIValueType), mappedParam);
            }

            return (uint)param;
        }

        /* Converts App parameter id to parameter name */
        protected override string ConvertToString(uint type)
        {
            // Plain cast; an id outside the enum prints as its number rather than a name.
            return ((HPAPIValueType)type).ToString();
        }
    }
}
