using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.SMBios
{
    /// <summary>
    /// A BIOS DA call: the class and selector it goes to, how it becomes the call's buffer and how the answer is read back.
    /// </summary>
    internal interface IDACommandData
    {
        ushort DAClass { get; }

        ushort DASelector { get; }

        CommandReturnCode Status { get; set; }

        MarshalBiosData AsBiosData();

        void ParseBiosData(MarshalBiosData biosData);
    }

    internal interface IDACallInterface
    {
        ThermalTable GetUserSelectableThermalTable();

        bool SetUserSelectableThermalTable(ThermalMode thermalMode);

        ChargingModes GetChargeMode();

        bool SetChargeMode(ChargingModes chargingMode);
    }

    /// <summary>
    /// Result the BIOS writes into cbRes1; Unknown is the -3 a request carries there before the call.
    /// </summary>
    internal enum CommandReturnCode
    {
        NoError = 0,
        InvalidInterfaceBuffer = -2,
        Unknown = -3
    }

    internal enum ThermalTableCommandType : uint
    {
        Get = 0,
        Set = 1
    }

    /// <summary>
    /// User-selectable thermal tables, one bit each.
    /// </summary>
    [System.Flags]
    internal enum ThermalMode : uint
    {
        Balanced = 0x01,
        Cool = 0x02,
        Quiet = 0x04,
        Ultra = 0x08,
        Battery = 0x10,
        GraphicsOptimized = 0x20
    }

    /// <summary>
    /// Fan failure handling byte of the thermal table answer.
    /// </summary>
    internal enum FanFailureMode : byte
    {
    }
}
