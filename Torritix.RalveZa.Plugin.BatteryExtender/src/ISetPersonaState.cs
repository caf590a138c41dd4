/*
 * Contract that SetPersonaState implements for reading and writing single power-manager settings;
 * the setters return false on failure, and those taking saveOldState record the prior value in
 * PersistentSettings when it is true.
 */
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

namespace RalveZa.Plugin.BatteryExtender
{
    public interface ISetPersonaState
    {
        bool SetEPP(EffectivePowerMode EppOverlay);
     
        EffectivePowerMode GetEPP();

        bool SetBatterSaver(bool active, uint batteryChargeTrigger, bool enabled, bool saveOldState);

        bool SetLocationState(string locationState, bool saveOldState);

        bool SetVideoPlayback(string videoPlaybackState, bool saveOldState);

        bool SetPlayingVideo(string playingVideoState, bool saveOldState);

        bool SetBluetoothState(string blueToothState, bool saveOldState);

        bool SetIntelGfxPowerPlan(string intelGfxPowerPlanState, bool saveOldState);

        bool SetAMDPowerPlayPowerPlan(string amdPowerPlayPowerPlanState, bool saveOldState);


    }
}
