/*
 * Adapts the shared BaseController to the FenreVio client. The constructor hands six value types
 * and two chunk types to the base map builders. Initialize connects under a fixed client name and
 * then registers callbacks. The conversion overrides turn shared APIValueType values into FenreVio
 * numbers, and FenreVio numbers into names.
 */
using MiviTia;
using MiviTia.Communication;
using MiviTia.Controller;
using QuavaviaAudioCommon;
using AlriNo;
using System;
using System.Collections.Generic;
using System.Linq;
using FenreVio;

namespace MiviTia.Controller.FenreVio
{
    class FenreVioController : BaseController
    {
        /// <summary>
        /// Passed to base.Initialize as the flags argument in place of the caller's nFlags.
        /// </summary>
        const int MODE_LOAD_ENDPOINT_FROM_XML = 0x40;

        #region Map
        /// <summary>
        /// Field initializers run before the base constructor, so this list and the chunk list are
        /// filled by the time the constructor body passes them on.
        /// </summary>
        List<FenreVioAPIValueType> _aAppParams = new List<FenreVioAPIValueType>
        {
            FenreVioAPIValueType.RenderAudioDeviceState,
            FenreVioAPIValueType.CaptureAudioDeviceState,
            FenreVioAPIValueType.RenderAudioDevice,
            FenreVioAPIValueType.CaptureAudioDevice,
            FenreVioAPIValueType.AudioPower,
            FenreVioAPIValueType.VoicePower,
        };

        List<FenreVioChunkValueType> _aAppChunks = new List<FenreVioChunkValueType>
        {
            FenreVioChunkValueType.RenderDeviceList,
            FenreVioChunkValueType.CaptureDeviceList,
        };

        #endregion
        public FenreVioController() :
            base()
        {
            BuildParamMap(_aAppParams);
            BuildChunkMap(_aAppChunks);
        }


        public override ICommunication Prepare()
        {
            CommunicationFactory factory = new CommunicationFactory();
            return factory.Create(CommunicationType.Shell, Communication.Shell.ShellType.eRPCNative);
        }

        public override bool Initialize(string strConnection = "", int nFlags = 0, string strPath = "")
        {
            // The && short-circuits, so RegisterCallback runs only after base.Initialize succeeds;
            // either failure returns false rather than throwing.
            return base.Initialize("FenreVioClient", MODE_LOAD_ENDPOINT_FROM_XML) && RegisterCallback();
        }

        /// <summary>
        /// Returns NotSet for an unmapped type; Enum.Parse throws if a mapped name is not a member
        /// of FenreVioAPIValueType.
        /// </summary>
        protected override uint ConvertToAppValueType(APIValueType type)
        {
            FenreVioAPIValueType eType = FenreVioAPIValueType.NotSet;
            // An unmapped type matches nothing, so FirstOrDefault yields a default pair whose Key
            // is null.
            string strValue = _map.FirstOrDefault(x => x.Value == type).Key;
            if (!string.IsNullOrEmpty(strValue))
            {
                eType = (FenreVioAPIValueType)Enum.Parse(typeof(FenreVioAPIValueType), strValue);
            }
            return (uint)eType;
        }

        protected override string ConvertToString(uint type)
        {
            // A number with no named member prints as its digits, so an undefined 999 becomes
            // "999".
            return ((FenreVioAPIValueType)type).ToString();
        }

        protected override string ConvertChunkToString(uint type)
        {
            return ((FenreVioChunkValueType)type).ToString();
        }

    }
}
