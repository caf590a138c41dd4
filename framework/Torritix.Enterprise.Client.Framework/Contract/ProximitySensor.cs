using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.ProximitySensor
{
    public interface IProximitySensor : IContract
    {
        void SetOnboardingCompletionStatus(bool value);
        SensorType GetSensorType();
        PlatformType GetPlatform();
        ServiceType GetService();
        SensorCategory GetSensorCategory();
        bool IsDPeMInstalled();
        string GetDPeMPath();
        bool IsODSnoozeEnabled();
        System.Threading.Tasks.Task StopODSnooze();
        bool StartODSnooze();
        SystemInfo GetSystemInfo();
    }

    public enum PlatformType
    {
        ADL,
        ADL2,
        Client,
        EMA,
        HPService,
        INVALID,
        IntelOnlookerCapable,
        KBL,
        LK15,
        Latitude,
        NA,
        PCAI,
        PO,
        SKU_20,
        SystemDataOnly,
        TGL,
        Tiger,
        UNKNOWN_RYZEN,
        Unknown,
        Unsupported,
        Vostro,
        WHL,
        RPL,
    }

    public enum SensorCategory
    {
        CO,
        Dual,
        EXTERNAL,
        External,
        Gandalf,
        INTEGRATED,
        Internal,
        Mixed,
        NA,
        None,
        Onlooker,
        TOF,
        Unknown,
        ValueChange,
    }

    public enum SensorType
    {
        Camera,
        ContextSensing,
        Cst,
        DigitalMic,
        Disabled,
        External_Camera,
        FIDAORLookAwayDetection,
        HPDApi,
        HPD_WithIRCamera,
        HumanPresenceSensorPlugin,
        Infrared,
        LookAwayDetection,
        MMWAVE_WLTR,
        NA,
        NetworkSensorPlugin,
        None,
        Onboard_Camera,
        TOF,
        TOF_VISION,
        ToF,
        ToFAndVision,
        TorritixSensor,
        UNKNOWN,
        Unavailable,
        VISION,
        Vision,
        WLTR,
        RealSense,
        External,
    }

    public enum ServiceType
    {
        CHS,
        HDDService,
        HSA,
        ICSS,
        ICST,
        INTEL_CML,
        INTEL_ICST,
        IPS,
        IUAS,
        LP,
        LookService,
        NA,
        // The presence service (IUAS) and the context sensing service (ICSS) under the names the plugin's
        // settings use.
        HP = IUAS,
        CS = ICSS,
    }

    public partial class SystemInfo
    {
    }
}
